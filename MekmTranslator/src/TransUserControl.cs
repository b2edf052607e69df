using System;
using System.Windows.Forms;

namespace MekmTranslator
{
    /// <summary>
    /// Base of the translated user controls, keyed like TransForm.
    /// </summary>
    public class TransUserControl : UserControl
    {
        public void Translate()
        {
            // Keys are prefixed with the concrete type name, so each derived control has its own
            // entries.
            MekmLanguages.TranslateControls(GetType().Name + ".", Controls);
        }

        public string Translate(string key, string text)
        {
            return MekmLanguages.Translate(GetType().Name + "." + key, text);
        }

        public static void PreTranslateAllTransUserControls()
        {
            foreach (Type type in TransObject.AllTypes(typeof(TransUserControl)))
            {
                // Only types with a parameterless constructor can be created here; the others are
                // skipped.
                if (type.GetConstructor(Type.EmptyTypes) == null) continue;
                using (TransUserControl control = (TransUserControl)Activator.CreateInstance(type))
                {
                    control.Translate();
                }
            }
        }
    }
}
