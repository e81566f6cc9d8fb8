namespace WidgetGraph
{
    public partial class BinaryStreamChart
    {
        protected BinaryStreamUserControl graph1;
    }
}
