namespace WidgetGraph
{
    public partial class BinaryStreamMap
    {
        protected global::WidgetGraph.BinaryStreamUserControl graph1;
    }
}
