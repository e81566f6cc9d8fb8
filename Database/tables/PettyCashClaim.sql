-- A contact's petty cash claim; its items are the job additional costs that carry its id
DROP TABLE IF EXISTS PettyCashClaim;
CREATE TABLE PettyCashClaim (
  PettyCashClaimID INT NOT NULL AUTO_INCREMENT PRIMARY KEY,
  CompanyContactID INT NOT NULL,
  ClaimDate DATETIME NOT NULL,
  Recommended TINYINT(1) NOT NULL DEFAULT 0,
  Approved TINYINT(1) NOT NULL DEFAULT 0,
  AmountPaid DECIMAL(18,2) NOT NULL DEFAULT 0,
  KEY (CompanyContactID)
);
