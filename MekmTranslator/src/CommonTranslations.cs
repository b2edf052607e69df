namespace MekmTranslator
{
    /// <summary>
    /// Texts that several parts of the product show.
    /// </summary>
    public class CommonTranslations : TransObject
    {
        /// <summary>
        /// {0} is the free space, for example "12 GB".
        /// </summary>
        public static string Free
        {
            get { return Translate("CommonTranslations.Free", "{0} frei"); }
        }
    }
}
