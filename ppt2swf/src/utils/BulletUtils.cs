/*
 * Builds the label of a numbered bullet from its style and number: an optional opening
 * parenthesis, the number as digits, letters or Roman numerals, then a closing parenthesis, a
 * period or nothing. convertNumberFormat makes these three choices in three switches over the
 * style, calling convertToAlpha or convertToRoman for the middle part.
 */
using System;
using System.Text;
using Microsoft.Office.Interop.PowerPoint;

namespace ppt2swf.utils
{
	class BulletUtils
	{
        /// <summary>
        /// Letters for 1, 10, 100 and 1000 and for 5, 50 and 500, indexed by power of ten; 5000 has
        /// no letter, and the thousands digit never reaches 4 or 9, where it would be used.
        /// </summary>
        private static String[] ONES = new string[] { "i", "x", "c", "m" };
        private static String[] FIVES = new string[] { "v", "l", "d", "" };

        public static string convertNumberFormat(PpNumberedBulletStyle style, int number)
        {
            StringBuilder sb = new StringBuilder();
            // Only the ParenBoth styles get an opening parenthesis; every other style has none.
            switch (style)
            {
                case PpNumberedBulletStyle.ppBulletRomanLCParenBoth:
                case PpNumberedBulletStyle.ppBulletAlphaLCParenBoth:
                case PpNumberedBulletStyle.ppBulletAlphaUCParenBoth:
                case PpNumberedBulletStyle.ppBulletArabicParenBoth:
                case PpNumberedBulletStyle.ppBulletRomanUCParenBoth:
                    sb.Append("(");
                    break;

                case PpNumberedBulletStyle.ppBulletAlphaLCParenRight:
                case PpNumberedBulletStyle.ppBulletAlphaUCParenRight:
                case PpNumberedBulletStyle.ppBulletArabicPlain:
                    break;
            }

            // Styles not listed here, the Arabic ones included, write the number as decimal
            // digits.
            switch (style)
            {
                case PpNumberedBulletStyle.ppBulletAlphaLCParenBoth:
                case PpNumberedBulletStyle.ppBulletAlphaLCParenRight:
                case PpNumberedBulletStyle.ppBulletAlphaLCPeriod:
                    sb.Append(convertToAlpha(number));
                    break;

                case PpNumberedBulletStyle.ppBulletAlphaUCParenBoth:
                case PpNumberedBulletStyle.ppBulletAlphaUCParenRight:
                case PpNumberedBulletStyle.ppBulletAlphaUCPeriod:
                    sb.Append(convertToAlpha(number).ToUpper());
                    break;


                case PpNumberedBulletStyle.ppBulletRomanLCParenBoth:
                case PpNumberedBulletStyle.ppBulletRomanLCParenRight:
                case PpNumberedBulletStyle.ppBulletRomanLCPeriod:
                    sb.Append(convertToRoman(number));
                    break;

                case PpNumberedBulletStyle.ppBulletRomanUCParenBoth:
                case PpNumberedBulletStyle.ppBulletRomanUCParenRight:
                case PpNumberedBulletStyle.ppBulletRomanUCPeriod:
                    sb.Append(convertToRoman(number).ToUpper());
                    break;

                default:
                    sb.Append(number);
                    break;
            }

            // ParenRight and ParenBoth styles close with a parenthesis, ArabicPlain has no mark,
            // and every other style ends with a period: ArabicParenBoth with 3 gives (3), and
            // AlphaUCPeriod with 2 gives B.
            switch (style)
            {
                case PpNumberedBulletStyle.ppBulletArabicParenRight:
                case PpNumberedBulletStyle.ppBulletAlphaLCParenBoth:
                case PpNumberedBulletStyle.ppBulletAlphaLCParenRight:
                case PpNumberedBulletStyle.ppBulletAlphaUCParenBoth:
                case PpNumberedBulletStyle.ppBulletAlphaUCParenRight:
                case PpNumberedBulletStyle.ppBulletArabicParenBoth:
                case PpNumberedBulletStyle.ppBulletRomanLCParenBoth:
                case PpNumberedBulletStyle.ppBulletRomanLCParenRight:
                case PpNumberedBulletStyle.ppBulletRomanUCParenBoth:
                case PpNumberedBulletStyle.ppBulletRomanUCParenRight:
                    sb.Append(")");
                    break;

                case PpNumberedBulletStyle.ppBulletArabicPlain:
                    break;

                default:
                    sb.Append(".");
                    break;
            }
            return sb.ToString();
        }

        public static string convertToAlpha(int num)
        {
            // Past z the letter repeats instead of carrying: the letter is (num − 1) mod 26 and
            // the count is (num − 1) / 26 + 1, so 1 gives a, 26 gives z, 27 gives aa and 28 gives
            // bb.
            return "".PadLeft(Math.Max((num - 1) / 26 + 1, 0), (char)(97 + (num - 1) % 26));
        }

        public static string convertToRoman(int num)
        {
            StringBuilder sb = new StringBuilder();
            // From 4000 on, the whole multiples of 4000 become one m per 1000, and the rest is
            // converted as usual: 5234 gives mmmm, then 1234 as mccxxxiv, together mmmmmccxxxiv.
            if (num > 3999)
            {
                sb.Append("".PadLeft((num - num % 4000) / 1000, 'm'));  // first compute M's
                num %= 4000;         // then work with what's left over
                if (num == 0)
                {
                    return sb.ToString();  // in case they asked for 4000, 8000, etc.
                }
            }
            int remainder = num;
            // Walks the powers of ten from 1000 down, writing each decimal digit with that place's
            // letters: 1994 gives m, cm, xc and iv, so mcmxciv.
            for (int i = ONES.Length - 1; i >= 0; i--)
            {
                // iterate through ONES and FIVES
                int baseNum = (int)Math.Pow(10.0, (double)i);
                if (remainder >= baseNum)
                {
                    int howMany = remainder / baseNum;     // how many copies of ONES[i] and FIVES[i]?
                    // A 9 uses the next place's one-letter, a 4 this place's five-letter, and 5 to
                    // 8 the five-letter followed by the extra ones, so a 7 in the tens gives lxx.
                    if (howMany == 9)
                    {        // 900
                        sb.Append(ONES[i] + ONES[i + 1]);
                    }
                    else if (howMany == 4)
                    {         // 400
                        sb.Append(ONES[i] + FIVES[i]);
                    }
                    else if (howMany >= 5)
                    {             // 500-800
                        sb.Append(FIVES[i]);
                        for (int j = 0; j < howMany - 5; j++)
                        {
                            sb.Append(ONES[i]);
                        }
                    }
                    else
                    {                     // 0-300
                        for (int j = 0; j < howMany; j++)
                        {
                            sb.Append(ONES[i]);
                        }
                    }
                    remainder %= baseNum;
                }
            }
            return sb.ToString();
        }

    }
}
