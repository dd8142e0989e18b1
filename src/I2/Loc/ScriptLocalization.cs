/*
 * Static shortcuts for translating a term. Each overload forwards to GetTermTranslation, filling
 * omitted arguments with defaults: RTL fixing follows the current language's direction, the
 * maximum line length is zero and numbers are not ignored.
 */
namespace I2.Loc
{
    public static class ScriptLocalization
    {
        public static string Get(string Term)
        {
            bool FixForRTL = LocalizationManager.IsRight2Left;
            int maxLineLengthForRTL = 0;
            bool ignoreNumbers = false;

            return LocalizationManager.GetTermTranslation( Term, FixForRTL, maxLineLengthForRTL, ignoreNumbers );
        }


        /// <summary>
        /// From this overload on, RTL fixing is the caller's choice whatever the current language.
        /// </summary>
        public static string Get(string Term, bool FixForRTL)
        {
            int maxLineLengthForRTL = 0;
            bool ignoreNumbers = false;

            return LocalizationManager.GetTermTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreNumbers);
        }


        public static string Get(string Term, bool FixForRTL, int maxLineLengthForRTL )
        {
            bool ignoreNumbers = false;

            return LocalizationManager.GetTermTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreNumbers);
        }

        public static string Get(string Term, bool FixForRTL, int maxLineLengthForRTL, bool ignoreNumbers )
        {
            return LocalizationManager.GetTermTranslation(Term, FixForRTL, maxLineLengthForRTL, ignoreNumbers);
        }
    }
}
