/*
 * Checks that the risk matrix endpoints return rows written straight to the database: one
 * multi-statement batch replaces a grid row and its probability, consequence and risk rows, then
 * each endpoint is read and the row with the test id is picked out.
 */
using static Tests.Backend;

namespace Tests;

/// <summary>The risk matrix: lorraTix's Matrix actions. Ids 32000-32999.</summary>
public class MatrixTests
{
    [Fact]
    public async Task Matrix_returns_the_grid_probabilities_consequences_and_risks()
    {
        // The inserts give no column names, so their values must follow each table's column order;
        // the grid row's values include the three ids inserted after it.
        Exec("DELETE FROM MatrixGrid WHERE MatrixGridID = 32000; INSERT INTO MatrixGrid VALUES (32000, 32000, 32001, 32002, 32003);" +
             "DELETE FROM MatrixProbability WHERE MatrixProbabilityID = 32001; INSERT INTO MatrixProbability VALUES (32001, 32000, 'Likely', 2);" +
             "DELETE FROM MatrixConsequence WHERE MatrixConsequenceID = 32002; INSERT INTO MatrixConsequence VALUES (32002, 32000, 'Major', 4);" +
             "DELETE FROM MatrixRisk WHERE MatrixRiskID = 32003; INSERT INTO MatrixRisk VALUES (32003, 32000, 'High', 255, 16777215, 1)");
        var grid = await GetJson("/lorraTix/api/Matrix");
        var cell = grid.GetProperty("Matrices").EnumerateArray().Single(m => m.GetProperty("MatrixGridID").GetInt32() == 32000);
        Assert.Equal(32003, cell.GetProperty("MatrixRiskID").GetInt32());
        // Count must equal the number of grid rows returned.
        Assert.Equal(grid.GetProperty("Matrices").GetArrayLength(), grid.GetProperty("Count").GetInt32());
        var probability = (await GetJson("/lorraTix/api/Matrix/Probability")).GetProperty("MatrixProbabilities").EnumerateArray().Single(p => p.GetProperty("MatrixProbabilityID").GetInt32() == 32001);
        Assert.Equal("Likely", probability.GetProperty("ProbabilityDesc").GetString());
        var consequence = (await GetJson("/lorraTix/api/Matrix/Consequence")).GetProperty("MatrixConsequences").EnumerateArray().Single(c => c.GetProperty("MatrixConsequenceID").GetInt32() == 32002);
        Assert.Equal("Major", consequence.GetProperty("ConsequenceDesc").GetString());
        var risk = (await GetJson("/lorraTix/api/Matrix/Risk")).GetProperty("Risks").EnumerateArray().Single(r => r.GetProperty("MatrixRiskID").GetInt32() == 32003);
        // Description, background colour and job priority are joined into one string, so one
        // failure shows all three.
        Assert.Equal("High 255 1", $"{risk.GetProperty("MatrixRiskDesc").GetString()} {risk.GetProperty("BackgroundColor").GetInt32()} {risk.GetProperty("JobPriorityID").GetInt32()}");
    }
}
