namespace BelneLia.TorroRex.PlotScreen
{
    /// <summary>
    /// A cut of the plot screens: its name and its bounds, kept as text in the given unit
    /// ("IBP" and "FBP" stand for the open ends). Compared by reference, as grid rows and
    /// dictionaries hold the same instances.
    /// </summary>
    public class PlotCut
    {
        private string _Name = string.Empty;
        private string _LowerTemperature = string.Empty;
        private string _UpperTemperature = string.Empty;
        private string _Unit = string.Empty;

        public PlotCut()
        {
        }

        public PlotCut(string name, string lowerTemperature, string upperTemperature, string unit)
        {
            _Name = name;
            _LowerTemperature = lowerTemperature;
            _UpperTemperature = upperTemperature;
            _Unit = unit;
        }

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public string LowerTemperature
        {
            get { return _LowerTemperature; }
            set { _LowerTemperature = value; }
        }

        public string UpperTemperature
        {
            get { return _UpperTemperature; }
            set { _UpperTemperature = value; }
        }

        public string Unit
        {
            get { return _Unit; }
            set { _Unit = value; }
        }

        public PlotCut Clone()
        {
            return new PlotCut(_Name, _LowerTemperature, _UpperTemperature, _Unit);
        }
    }
}
