namespace v1
{
    static class Module1
    {
        /// <summary>
        /// Depth of the month archive, the entries that GetMonthDateFix reads.
        /// </summary>
        public static int monthDepth = 40;
    }
}
