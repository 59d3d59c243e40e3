/*
 * Turns counter state into numbering text, and unpacks color channels. QCounter holds a counter's
 * settings. QCounterValue is the live value that QStyleSet creates and increments while it
 * processes linked style sets. QCounterSnapshot freezes one value so that QStyleSet.GetNumbering
 * can format it later with ToTaggedText in the counter's format. The snapshot keeps a reference to
 * its QCounterValue, so the number stays fixed while the format and the widest digit count are
 * read when the text is made. The color extensions read a QColor as a 32-bit value with alpha in
 * the top byte, then red, green and blue.
 */
namespace Cyvator.qdex.Core.Style
{
    /// <summary>
    /// Each method casts the color to uint, shifts its byte down to the bottom and masks off the
    /// higher bytes; for example 0x80FF4000 gives alpha 0x80, red 0xFF, green 0x40 and blue 0x00.
    /// </summary>
    public static class Extensions
    {
        public static uint Alpha(this QColor color)
        {
            // Multiplication binds tighter than the shift, so this shifts by 24 and leaves only
            // the top byte, which is why no mask is needed.
            return ((uint)(color) >> 8 * 3);
        }

        public static uint Red(this QColor color)
        {
            return ((uint)(color) >> 8 * 2) & 0xFF;
        }

        public static uint Green(this QColor color)
        {
            return ((uint)(color) >> 8 * 1) & 0xFF;
        }

        public static uint Blue(this QColor color)
        {
            return ((uint)(color)) & 0xFF;
        }
    }

    /******************/

    public class QCounter
    {
        /// <summary>
        /// InitialValue seeds each new QCounterValue, and Format picks the branch taken in
        /// QCounterSnapshot.ToTaggedText. ParentKey names the counter in the parent style set that
        /// QStyleSet.GetNumbering puts in front of this one, with Separator between them. The
        /// constructor defaults give no parent, decimal and a dot, so a nested chain reads like
        /// 2.1.3.
        /// </summary>
        public int InitialValue;
        public QNumberingStyle Format;
        public readonly QStyleKey Key;
        public QStyleKey ParentKey;
        public string Separator;

        public QCounter(QStyleKey key)
        {
            Key = key;
            ParentKey = QStyleKey.None;
            InitialValue = 0;
            Format = QNumberingStyle.Decimal;
            Separator = ".";
        }

    }

    /// <summary>
    /// Describes one step applied by QStyleSet.ProcessCounters: the counter found under Key in the
    /// parent style set is raised by Value, and a snapshot of the result is stored under
    /// NumberingKey, which numbering later reads.
    /// </summary>
    public class QCounterIncrement
    {
        /// <summary>
        /// A negative Value counts down; zero leaves the counter unchanged, but ProcessCounters
        /// still stores a fresh snapshot.
        /// </summary>
        public int Value; // by default one
        public readonly QStyleKey Key;

        public readonly QStyleKey NumberingKey;

        public QCounterIncrement(QStyleKey key, QStyleKey numberingKey)
        {
            Key = key;
            NumberingKey = numberingKey;
            Value = 1;
        } 
    }

    /// <summary>
    /// Value is copied at construction, so later increments of the shared QCounterValue do not
    /// change the text made from this snapshot, while the format and MaximumDigits are still read
    /// through CounterValue.
    /// </summary>
    public class QCounterSnapshot
    {
        public readonly QCounterValue CounterValue;

        public readonly int Value;

        public QCounterSnapshot(QCounterValue counterValue)
        {
            this.CounterValue = counterValue;
            this.Value = counterValue.Value;
        }

        /// <summary>
        /// Writes the magnitude in bijective base 26, where 1 is 'a', 26 is 'z' and 27 is 'aa'.
        /// Subtracting one before the first digit and after each division is what removes the zero
        /// digit. For 28, val starts at 27; 27 % 26 = 1 gives 'b', then val = 27 / 26 - 1 = 0 gives
        /// 'a', then val = -1 ends the loop, giving "ab".
        /// </summary>
        private string GetAlpha(char start)
        {
            // Zero has no letter form in this scheme, so it falls back to the digit.
            if (this.Value == 0)
            {
                return "0";
            }
            int val = System.Math.Abs(Value) - 1;
            System.Text.StringBuilder stbl = new System.Text.StringBuilder(CounterValue.MaximumDigits);
            do {
                stbl.Insert(0, (char)(start + (val % 26)));
                val = (val / 26) - 1;
            } while (val >= 0);
            // The sign is added after the digits because the loop works on the magnitude; -3
            // becomes "-c".
            if (Value < 0)
            {
                stbl.Insert(0, '-');
            }
            return stbl.ToString();
        }

        /// <summary>
        /// Uses the same bijective scheme as GetAlpha but in base 24, with 24 letters taken from
        /// the 25 code points that begin at start. For 25, val = 24 gives alpha, then val = 24 / 24
        /// - 1 = 0 gives alpha again, so the result is two alphas. For 18, val = 17 is moved to
        /// offset 18 by the skip, giving sigma.
        /// </summary>
        private string GetGreek(char start)
        {
            if (this.Value == 0)
            {
                return "0";
            }
            int val = System.Math.Abs(Value) - 1;
            System.Text.StringBuilder stbl = new System.Text.StringBuilder(CounterValue.MaximumDigits);
            do {
                int grk = val % 24;
                // Skip the code point after rho (final sigma or unassigned).
                if (grk >= 17)
                    grk++;
                stbl.Insert(0, (char)(start + grk));
                val = (val / 24) - 1;
            } while (val >= 0);
            if (Value < 0)
            {
                stbl.Insert(0, '-');
            }
            return stbl.ToString();
        }

        /// <summary>
        /// Holds thirteen glyphs indexed by the RomanDigit constants, from one up to a million.
        /// Entries from index 7 on add a combining overline (U+0305), the Roman mark for times a
        /// thousand, so v with a bar is 5,000.
        /// </summary>
        private static readonly string[] lowerRomanDigits = { "i", "v", "x", "l", "c", "d", "m", "v\u0305", "x\u0305", "l\u0305", "c\u0305", "d\u0305", "m\u0305" };

        private static readonly string[] upperRomanDigits = { "I", "V", "X", "L", "C", "D", "M", "V\u0305", "X\u0305", "L\u0305", "C\u0305", "D\u0305", "M\u0305" };

        /// <summary>
        /// Each constant is the one before it plus one, giving 0 through 12 in the same order as
        /// the digit arrays, so both must change together.
        /// </summary>
        private class RomanDigit
        {
            /// <summary>
            /// Index to represent the Roman numeral for one (1).
            /// </summary>
            public const int One = 0x00;

            /// <summary>
            /// Index to represent the Roman numeral for five (5).
            /// </summary>
            public const int Five = 1 * One + 1;

            /// <summary>
            /// Index to represent the Roman numeral for ten (10).
            /// </summary>
            public const int Ten = 1 * Five + 1;

            /// <summary>
            /// Index to represent the Roman numeral for fifty (50).
            /// </summary>
            public const int Fifty = 1 * Ten + 1;

            /// <summary>
            /// Index to represent the Roman numeral for one hundred (100).
            /// </summary>
            public const int Hundred = 1 * Fifty + 1;

            /// <summary>
            /// Index to represent the Roman numeral for five hundred (500).
            /// </summary>
            public const int FiveHundred = 1 * Hundred + 1;

            /// <summary>
            /// Index to represent the Roman numeral for one thousand (1,000).
            /// </summary>
            public const int Thousand = 1 * FiveHundred + 1;

            /// <summary>
            /// Index to represent the Roman numeral for five thousand (5,000).
            /// </summary>
            public const int FiveThousand = 1 * Thousand + 1;

            /// <summary>
            /// Index to represent the Roman numeral for ten thousand (10,000).
            /// </summary>
            public const int TenThousand = 1 * FiveThousand + 1;

            /// <summary>
            /// Index to represent the Roman numeral for fifty-thousand (50,000).
            /// </summary>
            public const int FiftyThousand = 1 * TenThousand + 1;

            /// <summary>
            /// Index to represent the Roman numeral for a hundred-thousand (100,000).
            /// </summary>
            public const int HundredThousand = 1 * FiftyThousand + 1;

            /// <summary>
            /// Index to represent the Roman numeral for five hundred-thousand (500,000).
            /// </summary>
            public const int FiveHundredThousand = 1 * HundredThousand + 1;

            /// <summary>
            /// Index to represent the Roman numeral for one million (10⁶, 1 with six zeroes).
            /// </summary>
            public const int Million = 1 * FiveHundredThousand + 1;
        }

        /// <summary>
        /// Converts the magnitude greedily, from the largest tier down. For each power of ten the
        /// digit is repeated val / tier times and the remainder is kept. The 9, 5 and 4 steps below
        /// a tier can then each match at most once, because each leaves val under the next check.
        /// For 1994: one M leaves 994, CM leaves 94, XC leaves 4 and IV leaves 0, giving MCMXCIV.
        /// Zero produces an empty string.
        /// </summary>
        private string GetRoman(string[] digits)
        {
            System.Text.StringBuilder stbl = new System.Text.StringBuilder(CounterValue.MaximumDigits);
            int val = System.Math.Abs(Value);
            //— M̅(1,000,000)
            if (val >= 1000000)
            {
                // Insert at the current length with a count appends that many copies, so 3,000,000
                // becomes three overlined m's; this top tier has no limit on repeats.
                stbl.Insert(stbl.Length, digits[RomanDigit.Million], val / 1000000);
                val %= 1000000;
            }
            //— C̅M̅(900,000)
            if (val >= 900000)
            {
                stbl.Append(digits[RomanDigit.HundredThousand]);
                stbl.Append(digits[RomanDigit.Million]);
                val -= 900000;
            }
            //— D̅(500,000)
            if (val >= 500000)
            {
                stbl.Append(digits[RomanDigit.FiveHundredThousand]);
                val -= 500000;
            }
            // — CD̅(400,000)
            if (val >= 400000)
            {
                stbl.Append(digits[RomanDigit.HundredThousand]);
                stbl.Append(digits[RomanDigit.FiveHundredThousand]);
                val -= 400000;
            }
            //— Cent̅ (100,000)
            if (val >= 100000)
            {
                stbl.Insert(stbl.Length, digits[RomanDigit.HundredThousand], val / 100000);
                val %= 100000;
            }
            //— XC̅ (90,000)
            if (val >= 90000)
            {
                stbl.Append(digits[RomanDigit.TenThousand]);
                stbl.Append(digits[RomanDigit.HundredThousand]);
                val -= 90000;
            }
            //— L̅ (50,000)
            if (val >= 50000)
            {
                stbl.Append(digits[RomanDigit.FiftyThousand]);
                val -= 50000;
            }
            //— XL̅ (40,000)
            if (val >= 40000)
            {
                stbl.Append(digits[RomanDigit.TenThousand]);
                stbl.Append(digits[RomanDigit.FiftyThousand]);
                val -= 40000;
            }
            //— Myriad̅ (10,000)
            if (val >= 10000)
            {
                stbl.Insert(stbl.Length, digits[RomanDigit.TenThousand], val / 10000);
                val %= 10000;
            }
            // — MX̅ (9,000)
            if (val >= 9000)
            {
                stbl.Append(digits[RomanDigit.Thousand]);
                stbl.Append(digits[RomanDigit.TenThousand]);
                val -= 9000;
            }
            // — V̅ = 5,000
            if (val >= 5000)
            {
                stbl.Append(digits[RomanDigit.FiveThousand]);
                val -= 5000;
            }
            // — MV̅ = 4000
            if (val >= 4000)
            {
                // From 4,000 up the overlined five is used, so 4,000 is M followed by V with a
                // bar; values from 1,000 to 3,999 fall through to plain repeated M.
                stbl.Append(digits[RomanDigit.Thousand]);
                stbl.Append(digits[RomanDigit.FiveThousand]);
                val -= 4000;
            }
            // — M = 1000
            if (val >= 1000)
            {
                stbl.Insert(stbl.Length, digits[RomanDigit.Thousand], val / 1000);
                val %= 1000;
            }
            // — CM (900)
            if (val >= 900)
            {
                stbl.Append(digits[RomanDigit.Hundred]);
                stbl.Append(digits[RomanDigit.Thousand]);
                val -= 900;
            }
            // — D = 500
            if (val >= 500)
            {
                stbl.Append(digits[RomanDigit.FiveHundred]);
                val -= 500;
            }
            // — CD = 400
            if (val >= 400)
            {
                stbl.Append(digits[RomanDigit.Hundred]);
                stbl.Append(digits[RomanDigit.FiveHundred]);
                val -= 400;
            }
            // — C = 100
            if (val >= 100)
            {
                stbl.Insert(stbl.Length, digits[RomanDigit.Hundred], val / 100);
                val %= 100;
            }
            // — XC = 90
            if (val >= 90)
            {
                stbl.Append(digits[RomanDigit.Ten]);
                stbl.Append(digits[RomanDigit.Hundred]);
                val -= 90;
            }
            // — L = 50
            if (val >= 50)
            {
                stbl.Append(digits[RomanDigit.Fifty]);
                val -= 50;
            }
            // — XL = 40
            if (val >= 40)
            {
                stbl.Append(digits[RomanDigit.Ten]);
                stbl.Append(digits[RomanDigit.Fifty]);
                val -= 40;
            }
            // — X = 10
            if (val >= 10)
            {
                stbl.Insert(stbl.Length, digits[RomanDigit.Ten], val / 10);
                val %= 10;
            }
            // - IX = 9
            if (val >= 9)
            {
                stbl.Append(digits[RomanDigit.One]);
                stbl.Append(digits[RomanDigit.Ten]);
                val -= 9;
            }
            // — V = 5
            if (val >= 5)
            {
                stbl.Append(digits[RomanDigit.Five]);
                val -= 5;
            }

            // — IV = 4
            if (val >= 4)
            {
                stbl.Append(digits[RomanDigit.One]);
                stbl.Append(digits[RomanDigit.Five]);
                val -= 4;
            }
            // — I = 1
            if (val >= 1)
            {
                // By this point only 0 to 3 can remain, written as repeated I's.
                stbl.Insert(stbl.Length, digits[RomanDigit.One], val);
            }
            // The sign is prefixed last because every tier works on the absolute value; -14
            // becomes -XIV.
            if (Value < 0)
            {
                stbl.Insert(0, '-');
            }
            return stbl.ToString();
        }

        /// <summary>
        /// Dispatches on the counter's own Format, so each counter in a hierarchical chain is
        /// formatted its own way; any format not listed throws NotSupportedException.
        /// </summary>
        public string ToTaggedText()
        {
            switch (CounterValue.Counter.Format)
            {
                case QNumberingStyle.Decimal:
                    {
                        return Value.ToString();
                    }
                case QNumberingStyle.DecimalLeadingZero:
                    {
                        // The D specifier pads to MaximumDigits with leading zeros, and that width
                        // is read now, not at capture; Value 7 with MaximumDigits 3 gives 007, and
                        // -7 gives -007.
                        string format = "D" + CounterValue.MaximumDigits.ToString();
                        return this.Value.ToString(format);
                    }
                case QNumberingStyle.LowerLatin:
                    {
                        return GetAlpha('a');
                    }
                case QNumberingStyle.LowerRoman:
                    {
                        return GetRoman(lowerRomanDigits);
                    }
                case QNumberingStyle.LowerGreek:
                    {
                        return GetGreek('α');
                    }
                case QNumberingStyle.UpperLatin:
                    {
                        return GetAlpha('A');
                    }
                case QNumberingStyle.UpperRoman:
                    {
                        return GetRoman(upperRomanDigits);
                    }
                case QNumberingStyle.UpperGreek:
                    {
                        return GetGreek('Α');
                    }
                // Bullet styles ignore the value and return image markup with the same scale and
                // baseline, followed by a no-break space (U+00A0) before the text that follows.
                case QNumberingStyle.BlackSquare:
                    {
                        return "<image src=\"blackSquare.png\" scale=\"0.015625\" baseline=\"-0.125\"/>" + "\u00A0";
                    }
                case QNumberingStyle.WhiteSquare:
                    {
                        return "<image src=\"whiteSquare.png\" scale=\"0.015625\" baseline=\"-0.125\"/>" + "\u00A0";
                    }
                case QNumberingStyle.BlackCircle:
                    {
                        return "<image src=\"blackCircle.png\" scale=\"0.015625\" baseline=\"-0.125\"/>" + "\u00A0";
                    }
                case QNumberingStyle.WhiteCircle:
                    {
                        return "<image src=\"whiteCircle.png\" scale=\"0.015625\" baseline=\"-0.125\"/>" + "\u00A0";
                    }
                case QNumberingStyle.BlackDiamond:
                    {
                        return "<image src=\"blackDiamond.png\" scale=\"0.015625\" baseline=\"-0.125\"/>" + "\u00A0";
                    }
                case QNumberingStyle.WhiteDiamond:
                    {
                        return "<image src=\"whiteDiamond.png\" scale=\"0.015625\" baseline=\"-0.125\"/>" + "\u00A0";
                    }
                case QNumberingStyle.BlackRightTriangle:
                    {
                        return "<image src=\"blackTriangle.png\" scale=\"0.015625\" baseline=\"-0.125\"/>" + "\u00A0";
                    }
                case QNumberingStyle.WhiteRightTriangle:
                    {
                        return "<image src=\"whiteTriangle.png\" scale=\"0.015625\" baseline=\"-0.125\"/>" + "\u00A0";
                    }
                case QNumberingStyle.BlackCircleFlat:
                    {
                        return "<image src=\"blackCircleFlat.png\" scale=\"0.015625\" baseline=\"-0.125\"/>" + "\u00A0";
                    }
                case QNumberingStyle.BlackDot:
                    {
                        return "<image src=\"blackDot.png\" scale=\"0.015625\" baseline=\"-0.125\"/>" + "\u00A0";
                    }
                case QNumberingStyle.BlackRing:
                    {
                        return "<image src=\"blackRing.png\" scale=\"0.015625\" baseline=\"-0.125\"/>" + "\u00A0";
                    }
                case QNumberingStyle.BlackSquareFlat:
                    {
                        return "<image src=\"blackSquareFlat.png\" scale=\"0.015625\" baseline=\"-0.125\"/>" + "\u00A0";
                    }

                default:
                    {
                        throw new System.NotSupportedException("The selected counter format is not currently supported.");
                    }

            }
        }

    }

    /******************/

    /// <summary>
    ///  Tracks the value of a counter.
    /// </summary>
    public class QCounterValue
    {
        /// <summary>
        /// This is shared mutable state: value changes through Increment, and maximumDigits only
        /// ever grows, keeping the widest magnitude the counter has reached.
        /// </summary>
        private int value;
        private int maximumDigits;

        public readonly QCounter Counter;

        public int Value
        {
            get
            {
                return this.value;
            }
        }

        public int MaximumDigits
        {
            get
            {
                return this.maximumDigits;
            }
        }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        /// <param name="counter">The config object for this counter. To access default key name, initial value, etc.</param>
        public QCounterValue(QCounter counter)
        {
            // InitialValue is copied, so changing the QCounter later does not affect a value
            // already created.
            this.Counter = counter;
            this.value = counter.InitialValue;
            // Zero is handled apart because Log10(0) is negative infinity; any other value gets
            // floor(log10(|value|)) + 1 digits, so 9 gives 1 and 10 gives 2.
            if (this.value == 0)
            {
                this.maximumDigits = 1;
                return;
            }
            // Note: One could wonder about negative values and math.log10, but it's irrelevant,
            // as the total digits for abs(-n) always the same as abs(n);
            this.maximumDigits = (int)System.Math.Log10(System.Math.Abs(value)) + 1;
        }

        /// <summary>
        /// Adds increment and widens maximumDigits when the new magnitude has more digits. Starting
        /// from 9, Increment(1) gives 10 with MaximumDigits 2, and a later step back to 9 keeps 2.
        /// Snapshots already taken keep their old Value but see the wider digit count.
        /// </summary>
        public void Increment(int increment)
        {
            this.value = this.value + increment;
            int digitCount = (int)(System.Math.Log10(System.Math.Abs(value))) + 1;
            if (digitCount > this.maximumDigits)
                this.maximumDigits = digitCount;
        }
    }

}
