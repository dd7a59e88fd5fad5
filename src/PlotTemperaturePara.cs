/*
 * Plain holder for one tagged temperature value and its unit; Value starts as NaN, not zero, so an
 * unset reading differs from a real 0.
 */
namespace BelneLia.TorroRex.PlotScreen
{
    public class PlotTemperaturePara
    {
        private string _Tag = string.Empty;
        private double _Value = double.NaN;
        private string _Unit = string.Empty;

        public string Tag
        {
            get { return _Tag; }
            set { _Tag = value; }
        }

        public double Value
        {
            get { return _Value; }
            set { _Value = value; }
        }

        public string Unit
        {
            get { return _Unit; }
            set { _Unit = value; }
        }
    }
}
