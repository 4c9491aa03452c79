/*
 * Renders a numeric counter as sixteen digit objects plus a currency symbol, four separators and a
 * decimal point. The value is held in hundredths, so digits 0 and 1 are the fractional places and
 * digit 2 upward the whole number. RollToValue and SnapToValue split a target value into per-digit
 * targets. Update then rebuilds the shown value from the digits, caps the speed of the lowest
 * driven digit by the remaining gap and advances it. RepositionDigits turns the display flags,
 * Width, Height and Justify into a scale and per-item origins, and Draw adds every digit and
 * visible symbol to one reused DrawingGroup. Digits exist only after InitializeOdometer has loaded
 * a font document, from the constructor or later through the font, type or frame setters; until
 * then the value and layout methods store what they can and return early.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Cache;
using static Logging;
using System;
using System.IO.Compression;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZalvaTro.PlayerViewWpf.Progressive
{
    /// <summary>
    /// An odometer that operates as a unit of <see cref="OdoDigit"/> composits.
    /// </summary>
    public class Odometer : IOdometerControl
    {
        /// <summary>
        /// Wheel, Flipper and Animated all build OdoWheel digits in InitializeOdometer; only
        /// Spinner builds OdoSpinner digits. The type is also passed on to OdometerFont.
        /// </summary>
        public enum OdometerType { Wheel, Spinner, Flipper, Animated };
        public enum SpinDirections { TopToBottom, BottomToTop };

        /// <summary>
        /// Origin of the odometer is only used to determine a set of adjusting offsets to the odometer position..
        /// <para>It does not (as of 11.2.0x) change any other aspects of rendering.</para>
        /// </summary>
        public Vector Origin { get; set; }

        public bool BackgroundOn { get; set; }

        public Color BackgroundColor { get; set; }

        /// <summary>
        /// When false, RollToValue and SnapToValue drop the hundredths before assigning digits, and
        /// only digit 2 upward is driven. The constructor sets it to true.
        /// </summary>
        public bool IncrementFractionals { get; set; }

        /// <summary>
        /// The Snap Threshold represents the value delta at which the odometer
        /// just changes the value to the new one rather than rolling to the new
        /// value. (in whole number format)
        /// </summary>
        public UInt64 SnapThreshold { get; set; }

        /// <summary>
        /// Upper bound on the speed Update allows the lowest driven digit; InitializeOdometer
        /// overwrites it with 100 whenever it builds digits, so set it after a rebuild.
        /// </summary>
        public Single MaxVelocity { get; set; }

        /// <summary>
        /// Odometer Acceleration in Digits Per Second. (dps)
        /// </summary>
        public Single Acceleration
        {
            get { return _accelCoefficient; }
            set
            {
                // Clamped into the range 1 to 10, so 25 becomes 10 and 0.2 becomes 1. RollToValue
                // multiplies the stored coefficient by 0.0015 before handing it to the driven
                // digit, giving 0.006 for a coefficient of 4.
                this._accelCoefficient = Math.Min(value, 10.0f);
                this._accelCoefficient = Math.Max(this._accelCoefficient, 1.0f);
            }
        }

        /// <summary>
        /// Odometer Deceleration in Digits per Second^2 or Units per Second^2
        /// </summary>
        public Single Deceleration
        {
            get { return this._decelCoefficient; }
            set
            {
                // Same 1 to 10 clamp as Acceleration. Update reads it only inside the velocity
                // cap, where it adds a fifth of its value to a base factor of 3, so a coefficient
                // of 5 gives a factor of 4.
                this._decelCoefficient = Math.Min(value, 10.0f);
                this._decelCoefficient = Math.Max(this._decelCoefficient, 1.0f);
            }
        }

        /// <summary>
        ///  This is the smallest number of digits that the odometer will have when not displaying leading zeros.
        /// </summary>
        public Byte OptimumDigits
        {
            get { return this._OptimumDigits; }
            // RepositionDigits compares this against EffectiveDigits, or EffectiveDigits minus 2
            // when fractions are hidden, and reserves width for the larger count. Like the other
            // display setters it relays out at once; before digits exist that call returns without
            // effect.
            set { this._OptimumDigits = value; this.RepositionDigits(); }
        }

        /// <summary>
        /// Leading zeros on the odometer show the maximum number of digits.
        /// If this is false the comma, decimal, and currency are still displayed properly.
        /// </summary>
        public Boolean ShowLeadingZeros
        {
            get { return this._ShowLeadingZeros; }
            set { this._ShowLeadingZeros = value; this.RepositionDigits(); }
        }

        /// <summary>
        /// This bool controls the display of the currency display.
        /// If the currency is behind the number instead of in-front of it, this must be true.
        /// If the CurrencySymbol has been turned off already, this will have no effect.
        /// </summary>
        public Boolean TrailingCurrencySymbol
        {
            get { return this._TrailingCurrencySymbol; }
            // In every justification the symbol goes after the rightmost shown digit when this is
            // true, and before the highest digit otherwise, taking two digit widths in the layout.
            set { this._TrailingCurrencySymbol = value; this.RepositionDigits(); }
        }


        /// <summary>
        /// This shows or hides the fractional portion of the odometer.
        /// </summary>
        public Boolean DisplayFractionals
        {
            get { return this._DisplayFractionals; }
            // When false, digits 0 and 1 and the decimal point are hidden, and RollToValue rounds
            // targets down to whole hundreds.
            set { this._DisplayFractionals = value; this.RepositionDigits(); }
        }

        /// <summary>
        /// This Hides the comma seperator.
        /// </summary>
        public Boolean DisplaySeparators
        {
            // Controls both the comma width added to the total used for scaling and whether commas
            // are placed; commas at positions beyond the digits in use are hidden either way.
            get { return this._DisplaySeperators; }
            set { this._DisplaySeperators = value; this.RepositionDigits(); }
        }

        /// <summary>
        /// This Hides the dollar.
        /// </summary>
        public Boolean DisplayCurrencySymbol
        {
            get { return this._DisplayCurrencySymbol; }
            // RepositionDigits uses this to set the symbol's ShowHide and to add its source width
            // to the total used for scaling.
            set { this._DisplayCurrencySymbol = value; this.RepositionDigits(); }
        }

        public Vector Scale
        {
            get { return this._Scale; }
            set
            {
                // RepositionDigits assigns this on every pass, so a value set from outside lasts
                // only until the next layout; each existing digit receives the same vector.
                this._Scale = value;
                if (this._Digits != null)
                {
                    for (Int32 i = 0; i < MAX_DIGITS; ++i)
                        if (this._Digits[i] != null)
                            this._Digits[i].Scale = value;
                }
            }
        }

        public Single Opacity
        {
            get { return this._opacity; }
            set
            {
                // Only stored here; Draw applies it to the whole DrawingGroup, so digits and
                // symbols fade together.
                this._opacity = value;
            }
        }

        /// <summary>
        /// Returns the value that digits are rolling up to.
        /// <para>If I was 105 and rolling to 400, FinalValue would return 400, and CurrentValue would return 5.</para>
        /// </summary>
        public UInt64 FinalValue { get { return this._FinalValue; } }

        /// <summary>
        /// Returns the value currently displayed by the digits.
        /// <para>If I was 105 and rolling to 400, FinalValue would return 400, and CurrentValue would return 5.</para>
        /// </summary>
        public UInt64 CurrentValue { get { return this._CurrentValue; } }

        public Vector Position
        {
            get { return this._Position; }
            set
            {
                // Each existing digit receives the same vector; per-digit offsets live in the
                // digits' Origin, which RepositionDigits sets.
                this._Position = value;
                if (this._Digits != null)
                {
                    for (Int32 i = 0; i < MAX_DIGITS; ++i)
                        if (this._Digits[i] != null)
                            this._Digits[i].Position = this._Position;
                }
            }
        }

        public bool Initialized
        {
            // Set only by the constructor when a font document was given; the font, type and frame
            // setters rebuild the digits without touching it.
            get { return this._Initialized; }
        }

        public Single Depth
        {
            get { return this._Depth; }
            set
            {
                // Pushed into every existing digit, and InitializeOdometer copies it into newly
                // built digits, so the value survives a rebuild.
                this._Depth = value;
                if (_Digits != null)
                {
                    for (Int32 i = 0; i < MAX_DIGITS; ++i)
                        if (this._Digits[i] != null)
                            this._Digits[i].Depth = this._Depth;
                }
            }
        }

        public Double Width
        {
            get { return this._Width; }
            set
            {
                // Target width for the scale RepositionDigits computes; the constructor and
                // SetPosition write the field directly, skipping this relayout.
                this._Width = value;
                this.RepositionDigits();
            }
        }

        public Double Height
        {
            get { return this._Height; }
            set
            {
                this._Height = value;
                this.RepositionDigits();
            }
        }

        public ZalvaTro.Download.Cache.CachedDocument CachedOdometerFont
        {
            get { return this._cachedOdometerFont; }
            set
            {
                // Rebuilds all sixteen digits from the new document. When the font loads this
                // resets CurrentValue to 0, then the digits are laid out and rolled back up to the
                // remembered FinalValue. A gap larger than SnapThreshold turns that roll into a
                // snap.
                InitializeOdometer(value, this._odoType, this._framesPerDigit);
                this.RepositionDigits();
                this.RollToValue(FinalValue);
            }
        }

        public OdoJustify Justify
        {
            get { return this._Justify; }
            set
            {
                // Unlike the other layout setters this only raises RepositionFlag, so the new
                // justification takes effect on the next Update call.
                this._Justify = value;
                this.RepositionFlag = true;
            }
        }

        public SpinDirections Spindirection
        {
            get { return this._SpinDirection; }
            set
            {
                // Only digits that already exist receive the direction.
                this._SpinDirection = value;
                if (this._Digits != null)
                {
                    for (Int32 i = 0; i < MAX_DIGITS; ++i)
                        if (_Digits[i] != null)
                            _Digits[i].SpinDirection = _SpinDirection;
                }
            }
        }

        /// <summary>
        /// Public so outside code can request a layout pass. Update checks it after moving the
        /// digits, and RepositionDigits clears it only at the end of a full pass, not when it
        /// returns early for lack of digits.
        /// </summary>
        public bool RepositionFlag;

        public OdometerType MeterType
        {
            get { return this._odoType; }
            set
            {
                // Rebuilds with the current font document and frame count, then follows the same
                // layout-then-roll sequence as the font setter.
                this.InitializeOdometer(this._cachedOdometerFont, value, this._framesPerDigit);
                this.RepositionDigits();
                this.RollToValue(FinalValue);
            }
        }

        public byte FramesPerDigit
        {
            get { return this._framesPerDigit; }
            set
            {
                // Same rebuild as MeterType, keeping the current font and type.
                this.InitializeOdometer(this._cachedOdometerFont, this._odoType, value);
                this.RepositionDigits();
                this.RollToValue(FinalValue);
            }
        }

        /// <summary>
        /// Recomputed on each Update from MaxVelocity and the remaining gap, and read only there.
        /// </summary>
        protected float _ClampedMaxVelocity;
        protected float _accelCoefficient;
        protected float _decelCoefficient;

        protected Byte _OptimumDigits;
        protected bool _ShowLeadingZeros;
        protected Boolean _TrailingCurrencySymbol;
        protected Boolean _DisplayFractionals;
        protected Boolean _DisplaySeperators;
        protected Boolean _DisplayCurrencySymbol;

        public const int DEFAULT_OPTIMUM_DIGITS = 6;
        public const int DEFAULT_SNAP_THRESHOLD = 2000;

        /// <summary>
        /// Size of the digit array. With the value in hundredths, digits 0 and 1 are fractional and
        /// 2 to 15 whole. The loops that assign digits stop at sixteen, so higher decimal places of
        /// a value are not shown.
        /// </summary>
        public const int MAX_DIGITS = 16;
        /// <summary>
        /// One separator per full group of three whole digits. RepositionDigits ties them to digit
        /// indices 5, 8, 11 and 14, which is exactly four positions.
        /// </summary>
        public const int MAX_COMMAS = 4;

        /// <summary>
        /// Index 0 is the least significant, hundredths, place. The array is null until
        /// InitializeOdometer succeeds, and the value, layout and drawing methods check _Digits[0]
        /// before using it.
        /// </summary>
        protected OdoDigit[] _Digits;

        /// <summary>
        /// Struct fields rather than properties, so the out arguments in InitializeOdometer and the
        /// Origin assignments in RepositionDigits write into them in place.
        /// </summary>
        protected SymbolInfo _CurrencySymbol;
        protected SymbolInfo _Decimal;
        /// <summary>
        /// In hundredths like FinalValue. RollToValue and Update rebuild it from the digits'
        /// current values, while SnapToValue sets it straight to the target.
        /// </summary>
        protected UInt64 _CurrentValue;
        protected UInt64 _FinalValue;

        protected Vector _Scale         = new Vector(1.0, 1.0);
        protected Vector _Position;
        protected bool _Initialized;
        protected Single _Depth;
        protected float _opacity        = 1.0f;

        // Not Implemented Yet
        protected BitmapImage _BackgroundTex;

        /// <summary>
        /// Elements are structs changed in place through the index. InitializeOdometer replaces the
        /// array, so comma state from a previous font is dropped.
        /// </summary>
        protected SymbolInfo[] _Commas  = new SymbolInfo[MAX_COMMAS];

        protected OdometerFont _OdoFont;

        protected Double _Width         = 800.0;
        protected Double _Height        = 200.0;

        protected OdoJustify _Justify;

        protected SpinDirections _SpinDirection;

        protected CachedDocument _cachedOdometerFont;
        protected OdometerType _odoType;
        protected Byte _framesPerDigit;

        /// <summary>
        /// Reused across frames; Draw clears its children first, so it holds only the current
        /// frame's images.
        /// </summary>
        protected DrawingGroup _OdometerDigitImages = new DrawingGroup();

        /// <summary>
        /// This constructor creates an odometer using the parameters of the tdata given
        /// instead of given separate parameters. Useful for constructing odometers from a text list.
        /// </summary>
        /// <param name="odotype">Type of odometer to draw.</param>
        /// <param name="odoFontDoc">Font Document containing the odometer info.</param>
        /// <param name="backgroundtexture">Odometer Background _CurrentTexture.</param>
        /// <param name="position">Position info.</param>
        /// <param name="framesperdigit">How far frame by frame the odometer is. (Animated Odo Only)</param>
        /// <param name="returnvalue">Error Code. 0 is OK.</param>
        public Odometer(OdometerType odotype, CachedDocument odoFontDoc, String backgroundtexture, Rect position, byte framesperdigit, out Int32 returnvalue) : this(odotype, odoFontDoc, position, framesperdigit, out returnvalue)
        {
            // Runs after the chained constructor has finished, including any InitializeOdometer
            // call and layout pass.
            this._Scale             = new Vector(1.0f, 1.0f);
            // An empty path skips loading. A load failure is logged and sets returnvalue to -1
            // even when the font initialised without error.
            if (backgroundtexture.Length > 0)
            {
                try
                {
                    // new Uri(string) accepts only an absolute URI, so a relative path throws and
                    // is handled by the catch below.
                    this._BackgroundTex = new BitmapImage(new Uri(backgroundtexture));
                }
                catch (Exception exc)
                {
                    Logger.Warn("Failed when attempting to load Odometer background _CurrentTexture: " + backgroundtexture, exc);
                    returnvalue = -1;
                }
            }
        }

        /// <summary>
        /// This Constructor initializes the odometer to the specified rval.
        /// Use this odometer initialization when using a single odometer instance per odometer.
        /// </summary>
        /// <param name="odotype">Odometer Type.</param>
        /// <param name="odoFontDoc">Font Document.</param>
        /// <param name="position">Position Info.</param>
        /// <param name="framesperdigit">How Far From Frame to Frame the odometer is. (Animated Odo Only)</param>
        /// <param name="returnvalue">Error Code. 0 is OK.</param>
        public Odometer(OdometerType odotype, CachedDocument odoFontDoc, Rect position, byte framesperdigit, out Int32 returnvalue)
        {
            // Goes through the Position property, but _Digits is still null, so no digit is
            // touched. Width and Height go to the fields, skipping the setters' layout calls.
            this.Position = new Vector(position.X, position.Y);
            this._Width = position.Width;
            this._Height = position.Height;

            // Defaults are six reserved digits, fractions shown and rolled, separators and
            // currency on, and a snap threshold of 2000 hundredths.
            this._OptimumDigits = DEFAULT_OPTIMUM_DIGITS;
            this._DisplayFractionals = true;
            this.IncrementFractionals = true;
            this._DisplaySeperators = true;
            this._DisplayCurrencySymbol = true;
            this.SnapThreshold = DEFAULT_SNAP_THRESHOLD;
            // The digits don't exist yet, so this is only stored; InitializeOdometer later copies
            // it into each digit.
            this.Depth = .50f;

            this._Scale = new Vector(1.0, 1.0);

            this.Spindirection = SpinDirections.TopToBottom;

            // _Initialized and the layout pass follow whatever code InitializeOdometer returned; a
            // nonzero code reaches the caller through returnvalue.
            if (odoFontDoc != null)
            {
                returnvalue = InitializeOdometer(odoFontDoc, odotype, framesperdigit);
                this._Initialized = true;
                this.RepositionDigits();
            }
            else
            {
                //delay initialization until the cachedFontDoc is set via the setter above.
                _odoType = odotype;
                // returnvalue -1 marks this deferred state.
                _framesPerDigit = framesperdigit;
                returnvalue = -1;
            }
        }

        /// <summary>
        /// This Method Initialized The Odometer.
        /// </summary>
        /// <returns>Returns any possible error codes</returns>
        protected virtual Int32 InitializeOdometer(CachedDocument odoFontDoc, OdometerType odotype, byte framesperdigit)
        {
            // Inputs are stored before the font load, so later setters rebuild from them even if
            // the load below fails.
            this._Commas = new SymbolInfo[MAX_COMMAS];
            _cachedOdometerFont = odoFontDoc;
            _odoType = odotype;
            _framesPerDigit = framesperdigit;

            // A nonzero code from OdometerFont returns at once, leaving _Digits and CurrentValue
            // as they were.
            this._OdoFont = new OdometerFont(odoFontDoc, odotype, framesperdigit, out Int32 errRV);
            if (errRV != 0)
                return errRV;

            // Digits are built from index 15 down to 0. Each takes the current Scale, Position and
            // Depth, and MaxVelocity is reset to 100 on each pass.
            switch (odotype)
            {
                case OdometerType.Wheel:
                    this._Digits = new OdoWheel[MAX_DIGITS];
                    for (Int32 i = 15; i > -1; --i)
                    {
                        this._Digits[i] = new OdoWheel(this, this._OdoFont);
                        this.MaxVelocity = 100.0f;
                        this._Digits[i].Scale = this._Scale;
                        this._Digits[i].Position.X = this.Position.X;
                        this._Digits[i].Position.Y = this.Position.Y;
                        this._Digits[i].Depth = this.Depth;
                    }
                    break;
                case OdometerType.Spinner:
                    this._Digits = new OdoSpinner[MAX_DIGITS];
                    for (Int32 i = 15; i > -1; --i)
                    {
                        this._Digits[i] = new OdoSpinner(this, this._OdoFont);
                        this.MaxVelocity = 100.0f;
                        this._Digits[i].Scale = this._Scale;
                        this._Digits[i].Position.X = this.Position.X;
                        this._Digits[i].Position.Y = this.Position.Y;
                        this._Digits[i].Depth = this.Depth;
                    }
                    break;
                case OdometerType.Flipper:
                    this._Digits = new OdoWheel[MAX_DIGITS];
                    for (Int32 i = 15; i > -1; --i)
                    {
                        this._Digits[i] = new OdoWheel(this, this._OdoFont);
                        this.MaxVelocity = 100.0f;
                        this._Digits[i].Scale = this._Scale;
                        this._Digits[i].Position.X = this.Position.X;
                        this._Digits[i].Position.Y = this.Position.Y;
                        this._Digits[i].Depth = this.Depth;
                    }
                    break;
                case OdometerType.Animated:
                    this._Digits = new OdoWheel[MAX_DIGITS];
                    for (Int32 i = 15; i > -1; --i)
                    {
                        this._Digits[i] = new OdoWheel(this, this._OdoFont);
                        this.MaxVelocity = 100.0f;
                        this._Digits[i].Scale = this._Scale;
                        this._Digits[i].Position.X = this.Position.X;
                        this._Digits[i].Position.Y = this.Position.Y;
                        this._Digits[i].Depth = this.Depth;
                    }
                    break;
            }
            /*  Set Up the symbols and decimals for getting the scale info */
            for (Int32 i = 0; i < MAX_DIGITS; ++i)
            {
                // Each digit gets the digit at i + 1 as its first neighbour and the digit at i - 1
                // as its second. Digit 0 has no second neighbour and digit 15 no first, so the
                // chain covers exactly the sixteen slots.
                if (i == 0)
                {
                    this._Digits[i].SetNeighborDigits(this._Digits[i + 1], null);
                }
                else if (i == 15)
                {
                    this._Digits[i].SetNeighborDigits(null, this._Digits[i - 1]);
                }
                else
                {
                    this._Digits[i].SetNeighborDigits(this._Digits[i + 1], this._Digits[i - 1]);
                }
            }

            // Source rectangles and textures come from the font, and all four comma slots get the
            // same separator image. Origins and visibility are left for RepositionDigits.
            this._OdoFont.GetCurrencySymbol(out this._CurrencySymbol.SrcRect, out this._CurrencySymbol.Tex);
            for (Int32 i = 0; i < MAX_COMMAS; ++i)
            {
                this._OdoFont.GetSeperator(out this._Commas[i].SrcRect, out this._Commas[i].Tex);
            }
            this._OdoFont.GetDecimal(out this._Decimal.SrcRect, out this._Decimal.Tex);
            // CurrentValue restarts at 0 after a rebuild, which is why the setters follow a
            // rebuild with RollToValue(FinalValue).
            errRV = 0;
            this._CurrentValue = 0;
            return errRV;
        }


        /// <summary>
        /// The value is in hundredths, so 12345 stands for 123.45. Targets below FinalValue, or
        /// more than SnapThreshold above CurrentValue, are snapped. Otherwise every digit gets its
        /// target, and only the lowest driven digit is started rolling.
        /// </summary>
        public void RollToValue(UInt64 value)
        {
            /* Lets Zero out cents IF chkDisplayFractionals is OFF.*/
            if (!this.DisplayFractionals || !this.IncrementFractionals)
            {
                // Integer division then multiplication drops the last two places: 12345 becomes
                // 12300. This runs when either fractions are hidden or they are not incremented.
                value /= 100;
                value *= 100;
            }

            if (value < this.FinalValue)
            {
                /* Can't roll down, all digits must be traversable from 0-9.
                   instead we snap down.*/
                this.SnapToValue(value);
                return;
            }

            /* From here on assume final value is bigger than current value*/
            this._FinalValue = value;
            if (this._Digits == null || this._Digits[0] == null)
            {
                return;
            }

            // The difference is in hundredths. With the default 2000, a jump from 100 to 2101
            // snaps, while 100 to 2100 rolls.
            if (this.FinalValue - this._CurrentValue > this.SnapThreshold)
            {
                this.SnapToValue(value);
                return;
            }
            /* Assume we are now rolling up*/
            if (!(this.DisplayFractionals && this.IncrementFractionals))
            {
                // From here value counts whole units and digit 2 is driven. The freewheel test
                // below still uses the gap in hundredths.
                value /= 100; //WholeNumbers

                /* Determine the digits effected by the value change.*/

                /* Freewheeling is when the digit can not reach its destination digit
                 * within 1 extra rotation. */
                if (this.FinalValue - this._CurrentValue > 10)
                    this._Digits[2].FreeWheelFlag = true;
                else
                    this._Digits[2].FreeWheelFlag = false;

                // With a coefficient of 4 the digit receives 0.006.
                this._Digits[2].Acceleration = 0.0015 * this._accelCoefficient;
                // Only digit 2 is started. The loop below sets FinalValue on digits 2 to 15,
                // including digit 2 again, and zeroes digits 0 and 1. For 12300, value is 123
                // here, so digit 2 rolls to 3 and digits 3 and 4 get 2 and 1.
                this._Digits[2].RollToValue((byte)(value % 10));

                /* force most digits to roll multiple times, and all 9s if present*/
                this._Digits[0].FinalValue = 0;
                this._Digits[1].FinalValue = 0;
                for (Int32 i = 2; i < MAX_DIGITS; ++i)
                {
                    this._Digits[i].FinalValue = (byte)(value % 10);
                    value /= 10;
                }
            }
            else //Roll Up Fractionals
            {
                /* Freewheeling is when the digit can not reach its destination digit
                 * within 1 extra rotation. */
                if (this.FinalValue - this._CurrentValue > 9)
                    this._Digits[0].FreeWheelFlag = true;
                else
                    this._Digits[0].FreeWheelFlag = false;

                // Here digit 0, the hundredths place, is driven; its freewheel test uses a gap
                // above 9. The loop assigns all sixteen targets from the full value, so 12345
                // gives 5, 4, 3, 2, 1 for digits 0 to 4 and 0 above.
                this._Digits[0].Acceleration = 0.0015 * this._accelCoefficient;

                this._Digits[0].RollToValue((byte)(value % 10));
                for (Int32 i = 0; i < MAX_DIGITS; ++i)
                {
                    this._Digits[i].FinalValue = (byte)(value % 10);
                    value /= 10;
                }
            }

            /* verify the value on our end*/
            this._CurrentValue = 0;
            // Rebuilt from digit 15 down, multiplying by 10 each step, so it reflects what the
            // digits currently show, not the target.
            for (Int32 i = MAX_DIGITS - 1; i > -1; --i)
            {
                this._CurrentValue *= 10;
                this._CurrentValue += this._Digits[i].GetCurrentValue();
            }
        }

        /// <summary>
        /// This function snaps the digits to the specified value, immediately.
        /// </summary>
        /// <param name="value"></param>
        public void SnapToValue(UInt64 value)
        {
            // Both values are set before the digit check, so CurrentValue reports the target even
            // before digits exist.
            this._FinalValue = value;
            this._CurrentValue = value;
            if (this._Digits == null || this._Digits[0] == null)
            {
                return;
            }

            // Unlike RollToValue, only IncrementFractionals decides the split here. When it is
            // false, digits 0 and 1 keep what they showed, and CurrentValue keeps the unrounded
            // value until Update rebuilds it from the digits.
            if (this.IncrementFractionals)
            {
                for (Int32 i = 0; i < MAX_DIGITS; ++i)
                {
                    this._Digits[i].SnapToValue((byte)(value % 10));
                    value /= 10;
                }
            }
            else
            {
                value /= 100;
                for (Int32 i = 2; i < MAX_DIGITS; ++i)
                {
                    this._Digits[i].SnapToValue((byte)(value % 10));
                    value /= 10;
                }
            }

            // Snapping can change which leading digits are nonzero, and with it EffectiveDigits,
            // so the layout is redone.
            this.RepositionDigits();
        }

        /// <summary>
        /// Advances the animation by timeSpan. The speed cap is MaxVelocity times (3 + Deceleration
        /// / 5) times gap / (SnapThreshold * 3), limited to MaxVelocity and floored at 0.5. With
        /// MaxVelocity 100, Deceleration 5, SnapThreshold 2000 and a gap of 600 hundredths this
        /// gives 100 * 4 * 0.1 = 40. A zero gap yields 0, so the 0.5 floor keeps the digit moving.
        /// </summary>
        public void Update(TimeSpan timeSpan)
        {
            if (this._Digits == null || this._Digits[0] == null)
            {
                return;
            }

            /* clear out the currentvalue and verify*/
            this._CurrentValue = 0;
            // Same most-significant-first rebuild as in RollToValue, so the gap used below
            // reflects where the digits are now.
            for (Int32 i = MAX_DIGITS - 1; i > -1; --i)
            {
                this._CurrentValue *= 10;
                this._CurrentValue += this._Digits[i].GetCurrentValue();
            }

            /* Determine Trailing Maximum Velocity */
            this._ClampedMaxVelocity = Math.Min(this.MaxVelocity, this.MaxVelocity * (3.0f + (this._decelCoefficient / 5.0f)) * ((float)(this._FinalValue - this.CurrentValue) / (float)(this.SnapThreshold * 3)));

            /* Prevent no-movement situation */
            this._ClampedMaxVelocity = Math.Max(this._ClampedMaxVelocity, 0.5f);

            /* Overshoot */
            if (this._ClampedMaxVelocity > this.MaxVelocity)
            {
                // The Min above already keeps the cap at or below MaxVelocity; this branch only
                // applies when the 0.5 floor exceeds a MaxVelocity below 0.5.
                this._ClampedMaxVelocity = this.MaxVelocity;
            }

            /* Force Velocity Based on Clamp.*/
            if (!(this.DisplayFractionals && IncrementFractionals))
            {
                // Only the driven digit's velocity is capped and only that digit is updated here;
                // the other digits are not updated directly by this method.
                if (this._Digits[2].Velocity > this._ClampedMaxVelocity)
                {
                    this._Digits[2].Velocity = this._ClampedMaxVelocity;
                }

                this._Digits[2].Update(timeSpan);

                // FreeWheelFlag is cleared once the gap falls under 10 hundredths; RollToValue
                // sets it again on a later call if the new gap is large.
                if (this._FinalValue - this._CurrentValue < 10)
                {
                    this._Digits[2].FreeWheelFlag = false;
                }
            }
            else
            {
                // Fractional path: digit 0 is capped and advanced instead of digit 2.
                if (this._Digits[0].Velocity > this._ClampedMaxVelocity)
                {
                    this._Digits[0].Velocity = this._ClampedMaxVelocity;
                }

                this._Digits[0].Update(timeSpan);

                if (this._FinalValue - this._CurrentValue < 10)
                {
                    this._Digits[0].FreeWheelFlag = false;
                }
            }

            /* Reposition Flag is used around max-speeds where the odometer was repositioned 
             * by altering the maximum velocity. */
            if (this.RepositionFlag)
            {
                // A Justify change waits for this call to take effect.
                this.RepositionDigits();
            }
        }

        public void SetPosition(Rect pos)
        {
            this.Position = new Vector(pos.X, pos.Y);
            // Width and Height go straight to the fields, so only the single RepositionDigits at
            // the end runs instead of one per setter.
            this._Width = pos.Width;
            this._Height = pos.Height;

            // Without digits only the position and size are stored; a later build picks them up.
            if (this._Digits == null || this._Digits[0] == null)
            {
                return;
            }

            for (Int32 i = 0; i < MAX_DIGITS; ++i)
            {
                this._Digits[i].Position = this.Position;
            }

            this.RepositionDigits();
        }

        public void Draw(DrawingContext drawingContext)
        {
            // The group is reset and given the current Opacity even when no digits exist; in that
            // case nothing is passed to drawingContext.
            _OdometerDigitImages.Children.Clear();
            _OdometerDigitImages.Opacity = (double)_opacity;

            if (this._Digits == null || _Digits[0] == null)
            {
                return;
            }

            if (this._BackgroundTex != null)
            {
                Rect SrcRect = new Rect((Int32)this.Position.X, (Int32)this.Position.Y, this.Width, this.Height);

                Rect BGRect = new Rect(0, 0, this._BackgroundTex.Width, this._BackgroundTex.Height);
            }

            for (Int32 i = 0; i < MAX_DIGITS; ++i)
            {
                // Each digit adds its own images to the shared group, from index 0 upward. The
                // symbols are added after them, so they render above the digits.
                this._Digits[i].Draw(_OdometerDigitImages);
            }

            for (Int32 i = 0; i < MAX_COMMAS; ++i)
            {
                if (this._Commas[i].ShowHide)
                {
                    // RepositionDigits stores Origin.X as minus the running x position, so the x
                    // offset is (xpos - Origin.X) * Scale.X. With xpos 120, odometer Origin 0 and
                    // Scale.X 0.5, the comma lands 60 to the right of Position.
                    Vector pos = new Vector((-this.Origin.X - this._Commas[i].Origin.X) * this.Scale.X, ((-this.Origin.Y + this._Commas[i].Origin.Y) * this.Scale.Y));

                    Vector offsetpos = this.Position + new Vector(pos.X, pos.Y);

                    // The destination size is the source rectangle scaled by the same factors, so
                    // symbols grow and shrink with the digits.
                    Rect srcdest = new Rect(offsetpos.X, offsetpos.Y, this._Commas[i].SrcRect.Width * this._Scale.X, this._Commas[i].SrcRect.Height * this._Scale.Y);

                    ImageDrawing image = new ImageDrawing(this._Commas[i].Tex, srcdest);

                    _OdometerDigitImages.Children.Add(image);
                }
            }

            /* Draw Decimal */
            if (this._Decimal.ShowHide)
            {

                // Same placement rule as the commas.
                Vector pos = new Vector((-Origin.X - _Decimal.Origin.X) * Scale.X, ((-Origin.Y + _Decimal.Origin.Y) * Scale.Y));

                Vector offsetpos = this.Position + new Vector(pos.X, pos.Y);

                Rect srcdest = new Rect(offsetpos.X, offsetpos.Y, this._Decimal.SrcRect.Width * this._Scale.X, this._Decimal.SrcRect.Height * this._Scale.Y);

                ImageDrawing image = new ImageDrawing(this._Decimal.Tex, srcdest);

                _OdometerDigitImages.Children.Add(image);
            }

            /* Draw Currency Symbol */
            if (this._CurrencySymbol.ShowHide)
            {
                // Same placement rule as the commas.
                Vector pos = new Vector((-this.Origin.X - this._CurrencySymbol.Origin.X) * this.Scale.X, ((-this.Origin.Y + this._CurrencySymbol.Origin.Y) * this.Scale.Y));

                Vector offsetpos = this.Position + new Vector(pos.X, pos.Y);

                Rect srcdest = new Rect(offsetpos.X, offsetpos.Y, this._CurrencySymbol.SrcRect.Width * _Scale.X, this._CurrencySymbol.SrcRect.Height * this._Scale.Y);

                ImageDrawing image = new ImageDrawing(this._CurrencySymbol.Tex, srcdest);

                _OdometerDigitImages.Children.Add(image);
            }

            // Everything goes out in one call, so the group's Opacity applies to the combined
            // image.
            drawingContext.DrawDrawing(_OdometerDigitImages);
        }

        /// <summary>
        /// Layout and image data for one non-digit glyph. Origin is the negative offset set by
        /// RepositionDigits, and SrcRect gives both the width used in totals and the drawn size.
        /// ShowHide decides whether Draw adds the glyph.
        /// </summary>
        protected struct SymbolInfo
        {
            public Vector Origin;
            public Rect SrcRect;
            public BitmapSource Tex;
            public Boolean ShowHide;
        }

        /// <summary>
        /// Computes the scale and every digit and symbol origin from the current value and display
        /// settings. It finds how many digit slots are in use, totals their width with decimal,
        /// commas and currency, and fits that total to Width and Height. It then walks the slots in
        /// the order set by Justify, moving a running x position by each item's unscaled width.
        /// </summary>
        private void RepositionDigits()
        {
            if (this._Digits == null || this._Digits[0] == null)
            {
                return;
            }

            /* Determine how many Digits to display. */
            Int32 DigitNum;
            Int32 EffectiveDigits = MAX_DIGITS;

            /* level off extra digits from values so we don't keep rolling them. 15 the max value*/
            for (Int32 i = 15; i > 2; --i)
            {
                // Scanning down from digit 15, EffectiveDigits ends as one more than the highest
                // digit that is nonzero or still rotating, and never goes below 3. For 12345
                // (digits 5, 4, 3, 2, 1 at indices 0 to 4) it becomes 5; for zero it stays 3.
                if ((this._Digits[i].GetCurrentValue() > 0) || (this._Digits[i].RotationPosition > 0))
                {
                    break;
                }

                EffectiveDigits = i;
            }

            // Number of comma widths added to the total: (5 - 1) / 3 gives 1 and (13 - 1) / 3
            // gives 4.
            DigitNum = (EffectiveDigits - 1) / 3;

            // Digit 0's width and height are used for every slot.
            Int32 DigitWidth = this._Digits[0].Width;
            Int32 DigitHeight = this._Digits[0].Height;
            Int32 TotalDigitsWidth;
            // With fractions shown, DigitWidth 40, EffectiveDigits 5, OptimumDigits 6 and a
            // decimal 20 wide give 6 * 40 + 20 = 260.
            if (this.DisplayFractionals)
            {
                if (EffectiveDigits < this.OptimumDigits)
                {
                    TotalDigitsWidth = (Int32)((this.OptimumDigits * DigitWidth) + this._Decimal.SrcRect.Width);
                }
                else
                {

                    TotalDigitsWidth = (Int32)((EffectiveDigits * DigitWidth) + this._Decimal.SrcRect.Width);
                }
            }
            else 
            {
                // Without fractions, the two fractional slots are removed from the count and the
                // decimal width is still added.
                if (EffectiveDigits - 2 < OptimumDigits)
                {
                    TotalDigitsWidth = (Int32)((OptimumDigits * DigitWidth) + _Decimal.SrcRect.Width);
                }
                else
                {
                    TotalDigitsWidth = (Int32)((EffectiveDigits - 2) * DigitWidth + _Decimal.SrcRect.Width);
                }
            }

            // Continuing the example, one comma 20 wide makes 280, and a currency symbol 40 wide
            // then makes 320.
            if (this.DisplaySeparators)
            {
                TotalDigitsWidth += (Int32)(DigitNum * this._Commas[0].SrcRect.Width);
            }


            if (this.DisplayCurrencySymbol)
            {
                TotalDigitsWidth += (Int32)this._CurrencySymbol.SrcRect.Width;
            }

            /* determine if TotalDigitsWidth or DigitHeight would result in a greater x pos scale */
            Vector actualscale = new Vector(1.0, 1.0);

            // A zero total or digit height leaves that axis at 1 instead of dividing by zero.
            if (TotalDigitsWidth != 0)
            {
                actualscale.X = (Single)((float)this.Width / TotalDigitsWidth);
            }

            if (DigitHeight != 0)
            {
                actualscale.Y = (Single)((float)this.Height / DigitHeight);
            }

            // Keeps the aspect ratio when there is spare width. With Width 800, Height 200, total
            // 320 and DigitHeight 100, X is 2.5 and Y is 2, so TotalDigitsWidth grows to 400 and X
            // drops to 2, and 400 * 2 still fills 800. When X is below Y, both are kept and the
            // glyphs are narrowed.
            if (actualscale.X > actualscale.Y)
            {
                TotalDigitsWidth = (Int32)(((float)TotalDigitsWidth * actualscale.X) / actualscale.Y);

                actualscale.X = actualscale.Y;
            }

            // Going through the property pushes the scale into every digit.
            this.Scale = new Vector(actualscale.X, actualscale.Y);

            // Each branch writes Origin.X as the negative running position, and Draw applies Scale
            // afterwards. A Justify value other than these three matches no branch and leaves the
            // previous layout in place.
            switch (this.Justify)
            {
                case OdoJustify.Center:
                    {
                        // Center starts at 0 and moves right, so spare width from the scale step
                        // ends up after the last item.
                        Int32 xpos = 0;
                        Int32 commapos = 0;

                        if (this.DisplayCurrencySymbol)
                        {
                            this._CurrencySymbol.ShowHide = true;
                        }
                        else
                        {
                            this._CurrencySymbol.ShowHide = false;
                        }

                        // A leading symbol takes two digit widths before the highest digit.
                        if (this.DisplayCurrencySymbol && !this.TrailingCurrencySymbol)
                        {
                            /* position currency symbol */
                            this._CurrencySymbol.Origin.X = -xpos;
                            this._CurrencySymbol.Origin.Y = 0;
                            this._CurrencySymbol.ShowHide = true;
                            xpos += DigitWidth * 2;

                        }

                        // Whole digits run from the highest in use down to digit 2. A comma
                        // follows digit i when i is 5, 8, 11 or 14, taking half a digit width.
                        for (Int32 i = EffectiveDigits - 1; i > 1; --i)
                        {
                            this._Digits[i].Origin.X = -xpos;
                            this._Digits[i].Origin.Y = 0;
                            this._Digits[i].ShowDigit = true;
                            xpos += DigitWidth;

                            if (this.DisplaySeparators && (i > 2) && (((i - 2) % 3) == 0))
                            {
                                this._Commas[commapos].Origin.X = -xpos;
                                this._Commas[commapos].Origin.Y = 0;
                                this._Commas[commapos].ShowHide = true;
                                commapos++;
                                xpos += DigitWidth >> 1;
                            }
                        }

                        /*hide extra comma's*/
                        for (Int32 i = EffectiveDigits; i < MAX_DIGITS; ++i)
                        {
                            /* Hide Any Commas Needed */
                            if ((i > 2) && (((i - 2) % 3) == 0))
                            {
                                // Commas at positions beyond EffectiveDigits are hidden. commapos
                                // carries on from the loop above, so across both loops each of the
                                // four slots is visited at most once.
                                this._Commas[commapos].ShowHide = false;
                                commapos++;
                            }
                            this._Digits[i].ShowDigit = false;
                        }

                        if (this.DisplayFractionals)
                        {
                            // Decimal, then digit 1, then digit 0; the decimal takes half a digit
                            // width.
                            this._Decimal.Origin.X = -xpos;
                            this._Decimal.Origin.Y = 0;
                            this._Decimal.ShowHide = true;
                            xpos += DigitWidth >> 1;


                            this._Digits[1].Origin.X = -xpos;
                            this._Digits[1].Origin.Y = 0;
                            this._Digits[1].ShowDigit = true;
                            xpos += DigitWidth;



                            this._Digits[0].Origin.X = -xpos;
                            this._Digits[0].Origin.Y = 0;
                            this._Digits[0].ShowDigit = true;

                        }
                        else
                        {
                            // With fractions off, both fraction digits and the decimal are hidden,
                            // and the whole digits end at digit 2.
                            this._Digits[0].ShowDigit = false;
                            this._Digits[1].ShowDigit = false;
                            this._Decimal.ShowHide = false;
                        }

                        // A trailing symbol follows the last placed item and takes two digit
                        // widths.
                        if (this.DisplayCurrencySymbol && this.TrailingCurrencySymbol)
                        {
                            /* position currency symbol */
                            this._CurrencySymbol.Origin.X = -xpos;
                            this._CurrencySymbol.Origin.Y = 0;
                            this._CurrencySymbol.ShowHide = true;
                            xpos += DigitWidth * 2;

                        }
                        break;
                    }

                case OdoJustify.Left:
                    {
                        /* Called Right To Left For Debug Purposes a Carry over from the older versions.*/
                        Int32 xpos = TotalDigitsWidth;

                        // Left starts at TotalDigitsWidth and moves left: trailing currency, the
                        // fraction digits and decimal, whole digits from 2 upward, then leading
                        // currency. Items end flush with TotalDigitsWidth, and spare width from
                        // the scale step is left before the first item.
                        if (this.DisplayCurrencySymbol)
                        {
                            this._CurrencySymbol.ShowHide = true;
                        }
                        else
                        {
                            this._CurrencySymbol.ShowHide = false;
                        }



                        if (this.DisplayCurrencySymbol && this.TrailingCurrencySymbol)
                        {
                            /* position currency symbol */
                            xpos -= DigitWidth * 2;
                            this._CurrencySymbol.Origin.X = -xpos;
                            this._CurrencySymbol.Origin.Y = 0;
                            this._CurrencySymbol.ShowHide = true;
                        }

                        if (this.DisplayFractionals)
                        {
                            // Each item is placed after subtracting its width, so Origin marks its
                            // left edge. With DigitWidth 40 and xpos 400, digit 0 sits at 360 and
                            // digit 1 at 320.
                            xpos -= DigitWidth;

                            this._Digits[0].Origin.X = -xpos;
                            this._Digits[0].Origin.Y = 0;
                            this._Digits[0].ShowDigit = true;
                            xpos -= DigitWidth;


                            this._Digits[1].Origin.X = -xpos;
                            this._Digits[1].Origin.Y = 0;
                            this._Digits[1].ShowDigit = true;

                            xpos -= DigitWidth >> 1;

                            this._Decimal.Origin.X = -xpos;
                            this._Decimal.Origin.Y = 0;
                            this._Decimal.ShowHide = true;
                        }
                        else
                        {
                            this._Digits[0].ShowDigit = false;
                            this._Digits[1].ShowDigit = false;
                            this._Decimal.ShowHide = false;
                        }

                        Int32 CommaPos = 0;
                        for (Int32 i = 2; i < EffectiveDigits; ++i)
                        {
                            // Moving left, the comma for positions 5, 8, 11 and 14 is placed
                            // before that digit, so it falls between digits i and i - 1, as in
                            // Center.
                            if (this.DisplaySeparators && (i > 2) && (((i - 2) % 3) == 0))
                            {
                                xpos -= DigitWidth >> 1;
                                this._Commas[CommaPos].Origin.X = -xpos;
                                this._Commas[CommaPos].Origin.Y = 0;
                                this._Commas[CommaPos].ShowHide = true;
                                CommaPos++;
                            }

                            xpos -= DigitWidth;

                            this._Digits[i].Origin.X = -xpos;
                            this._Digits[i].Origin.Y = 0;
                            this._Digits[i].ShowDigit = true;
                        }

                        for (Int32 i = EffectiveDigits; i < MAX_DIGITS; ++i)
                        {
                            // Hides the commas past the digits in use and carries CommaPos on, as
                            // in Center.
                            if (i > 2 && (((i - 2) % 3) == 0))
                            {
                                this._Commas[CommaPos].ShowHide = false;
                                CommaPos++;
                            }
                            this._Digits[i].ShowDigit = false;
                        }

                        // The leading symbol goes last, two digit widths left of the highest
                        // digit.
                        if (this.DisplayCurrencySymbol && !this.TrailingCurrencySymbol)
                        {
                            /* position currency symbol */
                            xpos -= DigitWidth * 2;
                            this._CurrencySymbol.Origin.X = -xpos;
                            this._CurrencySymbol.Origin.Y = 0;
                            this._CurrencySymbol.ShowHide = true;
                        }
                        break;
                    }

                case OdoJustify.Right:
                    {
                        Int32 xpos = TotalDigitsWidth;

                        // Two passes. The first lays out exactly as Left does and leaves xpos at
                        // the spare width; the second starts at TotalDigitsWidth minus half of it,
                        // splitting the spare width evenly. With a total of 400 and 320 of
                        // content, pass one ends at 80 and pass two runs from 360 down to 40.
                        for (Int32 dodigits = 0; dodigits < 2; ++dodigits)
                        {
                            if (dodigits == 1)
                            {
                                xpos = TotalDigitsWidth - (xpos / 2);
                            }
                            else
                            {
                                xpos = TotalDigitsWidth;
                            }
                            if (this.DisplayCurrencySymbol)
                            {
                                this._CurrencySymbol.ShowHide = true;
                            }
                            else
                            {
                                this._CurrencySymbol.ShowHide = false;
                            }
                            if (this.DisplayCurrencySymbol && this.TrailingCurrencySymbol)
                            {
                                /* position currency symbol */
                                xpos -= DigitWidth * 2;
                                this._CurrencySymbol.Origin.X = -xpos;
                                this._CurrencySymbol.Origin.Y = 0;
                                this._CurrencySymbol.ShowHide = true;
                            }
                            if (this.DisplayFractionals)
                            {
                                xpos -= DigitWidth;

                                this._Digits[0].Origin.X = -xpos;
                                this._Digits[0].Origin.Y = 0;
                                this._Digits[0].ShowDigit = true;

                                xpos -= DigitWidth;

                                this._Digits[1].Origin.X = -xpos;
                                this._Digits[1].Origin.Y = 0;
                                this._Digits[1].ShowDigit = true;

                                xpos -= DigitWidth >> 1;

                                this._Decimal.Origin.X = -xpos;
                                this._Decimal.Origin.Y = 0;
                                this._Decimal.ShowHide = true;
                            }
                            else
                            {
                                this._Digits[0].ShowDigit = false;
                                this._Digits[1].ShowDigit = false;
                                this._Decimal.ShowHide = false;
                            }

                            Int32 CommaPos = 0;
                            for (Int32 i = 2; i < EffectiveDigits; ++i)
                            {
                                if (DisplaySeparators && (i > 2) && (((i - 2) % 3) == 0))
                                {
                                    xpos -= DigitWidth >> 1;
                                    this._Commas[CommaPos].Origin.X = -xpos;
                                    this._Commas[CommaPos].Origin.Y = 0;
                                    this._Commas[CommaPos].ShowHide = true;
                                    CommaPos++;
                                }

                                xpos -= DigitWidth;

                                this._Digits[i].Origin.X = -xpos;
                                this._Digits[i].Origin.Y = 0;
                                this._Digits[i].ShowDigit = true;

                            }
                            for (Int32 i = EffectiveDigits; i < MAX_DIGITS; ++i)
                            {
                                if (i > 2 && (((i - 2) % 3) == 0))
                                {
                                    this._Commas[CommaPos].ShowHide = false;
                                    CommaPos++;
                                }
                                this._Digits[i].ShowDigit = false;
                            }

                            if (DisplayCurrencySymbol && !TrailingCurrencySymbol)
                            {
                                /* position currency symbol */
                                xpos -= DigitWidth * 2;
                                this._CurrencySymbol.Origin.X = -xpos;
                                this._CurrencySymbol.Origin.Y = 0;
                                this._CurrencySymbol.ShowHide = true;
                            }
                        }
                    }
                    break;
            }

            /* We have now finished the reposition of the digits. */
            this.RepositionFlag = false;
        }
    }
}
