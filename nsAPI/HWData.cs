// some common structures
namespace nsNorriRix
{
    namespace nsAPI
    {
    /// <summary>
    /// Time value kept as a signed count of 10 ps ticks in _time. All unit properties convert to
    /// and from that count, so 1 us is 100000 ticks, and the long range covers roughly 92 million
    /// seconds either way.
    /// </summary>
    public struct Time
    {
        // store time as an long with 10psec resolution
        public long _time;

        /// <summary>
        /// Takes whole microseconds: new Time(3L) stores 300000 ticks.
        /// </summary>
        public Time(long time)
        {
            _time = time * 100000;
        }//ctor

        /// <summary>
        /// A struct constructor must assign _time before it can call the us setter on this; the
        /// setter then replaces it, so new Time(2.5) stores 250000.
        /// </summary>
        public Time(double us)
        {
            _time = 0;
            this.us = us;
        }//ctor


        /// <summary>
        /// Both operators combine raw tick counts directly, so no rounding occurs beyond what each
        /// operand already had.
        /// </summary>
        public static Time operator +(Time t1, Time t2)
        {
            Time tr = new Time()
            {
                _time = t1._time + t2._time,
            };
            return tr;
        }

        public static Time operator -(Time t1, Time t2)
        {
            Time tr = new Time()
            {
                _time = t1._time - t2._time,
            };
            return tr;
        }

        /// <summary>
        /// Prints microseconds: 250000 ticks gives "2.5us".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}us", us);
        }


        // properties in different time units
        public double ns
        {
            get { return (double)_time / 100.0; }
            // Setters truncate toward zero when casting to long: setting ns to 1.237 gives 123
            // ticks, which reads back as 1.23.
            set { _time = (long)(value * 100.0); }
        }
        public double us
        {
            get { return (double)_time / (100.0 * 1000.0); }
            set { _time = (long)(value * 100.0 * 1000.0); }
        }
        public double ms
        {
            get { return (double)_time / (100.0 * 1000.0 * 1000.0); }
            set { _time = (long)(value * 100.0 * 1000.0 * 1000.0); }
        }
        public double sec
        {
            get { return (double)_time / (100.0 * 1000.0 * 1000.0 * 1000.0); }
            set { _time = (long)(value * 100.0 * 1000.0 * 1000.0 * 1000.0); }
        }

        public long ps_10
        {
            get { return _time; }
            set { _time = value; }
        }
    }

    /// <summary>
    /// Frequency kept as a signed count of millihertz in _Freq. The Hz, KHz, MHz and GHz properties
    /// scale by powers of 1000, and their setters truncate the same way Time's do.
    /// </summary>
    public struct Frequency
    {
        // store frequency as an long with 1mHz resolution
        public long _Freq;

        /// <summary>
        /// Takes millihertz, not hertz.
        /// </summary>
        public Frequency(long Freq)
        {
            _Freq = Freq;
        }//ctor

        public Frequency(double MHz)
        {
            _Freq = 0;
            this.MHz = MHz;
        }

        /// <summary>
        /// The two implicit conversions read numbers differently: an integer is taken as millihertz
        /// and a double as megahertz, so 100 becomes 0.1 Hz while 100.0 becomes 100 MHz.
        /// </summary>
        public static implicit operator Frequency(long f)
        {
            return new Frequency(f);
        }

        public static implicit operator Frequency(double f)
        {
            return new Frequency(f);
        }

        // properties in different Frequency units
        public double mHz
        {
            get { return (double)_Freq; }
            set { _Freq = (long)(value); }
        }
        public long mHz_long
        {
            get { return _Freq; }
            set { _Freq = value; }
        }

        public double Hz
        {
            get { return (double)_Freq / 1000.0; }
            set { _Freq = (long)(value * 1000.0); }
        }
        public double KHz
        {
            get { return (double)_Freq / (1000.0 * 1000.0); }
            set { _Freq = (long)(value * 1000.0 * 1000.0); }
        }
        public double MHz
        {
            get { return (double)_Freq / (1000.0 * 1000.0 * 1000.0); }
            set { _Freq = (long)(value * 1000.0 * 1000.0 * 1000.0); }
        }
        public double GHz
        {
            get { return (double)_Freq / (1000.0 * 1000.0 * 1000.0 * 1000.0); }
            set { _Freq = (long)(value * 1000.0 * 1000.0 * 1000.0 * 1000.0); }
        }
    }

    /// <summary>
    /// Voltage kept in volts as a double; uV and mV scale by 1e6 and 1e3 with no rounding to
    /// integers.
    /// </summary>
    public struct Voltage
    {
        public double _Volts;
        public Voltage(double v)
        {
            _Volts = v;
        }
        /// <summary>
        /// The int overload converts exactly to double, so new Voltage(3) holds 3.0 V.
        /// </summary>
        public Voltage(int v)
        {
            _Volts = v;
        }
        public double uV
        {
            get { return _Volts * 1000000.0; }
            set { _Volts = value / 1000000.0; }
        }
        public double mV
        {
            get { return _Volts * 1000.0; }
            set { _Volts = value / 1000.0; }
        }
        public double V
        {
            get { return _Volts; }
            set { _Volts = value; }
        }
    }//Voltage

    public enum eDimensionUnits { um, mm, cm, meter, mil, inch };
    /// <summary>
    /// Length kept in microns as a decimal, so conversions with the exact decimal factors
    /// round-trip: 1 inch is stored as 25400 and reads back as 1.
    /// </summary>
    public struct LinearDimension
    {
        // store dimension as in uM, as decimal | /Microns
        public decimal _Microns;

        public LinearDimension(decimal d, eDimensionUnits e)
        {
            // Scales d by the unit's size in microns: mm 1000, cm 10000, meter 1000000, inch
            // 25400, mil 25.4. An enum value outside these cases yields 0.
            switch (e)
            {
                case eDimensionUnits.um:
                    _Microns = d;
                    break;
                case eDimensionUnits.mm:
                    _Microns = d * 1000;
                    break;
                case eDimensionUnits.cm:
                    _Microns = d * 10000;
                    break;
                case eDimensionUnits.meter:
                    _Microns = d * 1000000;
                    break;
                case eDimensionUnits.inch:
                    _Microns = d * (2.54m * 10000m);
                    break;
                case eDimensionUnits.mil:
                    _Microns = d * (0.0254m * 1000m);
                    break;
                default:
                    _Microns = 0;
                    break;
            }
        }

        /// <summary>
        /// Treats d as millimetres: LinearDimension(1.5m) stores 1500 microns.
        /// </summary>
        public LinearDimension(decimal d)// same as d*1000
        {
            _Microns = d * 1000;
        }

        public decimal um
        {
            get { return _Microns; }
            set { _Microns = value; }
        }

        public decimal mm
        {
            get { return _Microns / 1000m; }
            set { _Microns = value * 1000m; }
        }
        public decimal cm
        {
            get { return _Microns / 10000m; }
            set { _Microns = value * 10000m; }
        }
        public decimal meter
        {
            get { return _Microns / 1000000m; }
            set { _Microns = value * 1000000m; }
        }
        public decimal mil
        {
            get { return _Microns / (0.0254m * 1000m); }
            set { _Microns = value * (0.0254m * 1000m); }
        }
        public decimal inch
        {
            get { return _Microns / (2.54m * 10000m); }
            set { _Microns = value * (2.54m * 10000m); }
        }
    }
    }//nsAPI
}//nsNorriRix
