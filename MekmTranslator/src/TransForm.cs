using System;
using System.Windows.Forms;

namespace MekmTranslator
{
    /// <summary>
    /// Base of the translated forms: keys are the form's type name and the control's name or the
    /// key given in the code.
    /// </summary>
    public class TransForm : Form
    {
        public void Translate()
        {
            string prefix = GetType().Name + ".";
            if (MekmLanguages.IsText(Text)) Text = MekmLanguages.Translate(prefix + "$this", Text);
            MekmLanguages.TranslateControls(prefix, Controls);
        }

        public string Translate(string key, string text)
        {
            return MekmLanguages.Translate(GetType().Name + "." + key, text);
        }

        /// <summary>
        /// Creates every other form with a parameterless constructor once, so that its keys are
        /// collected. The running main form is skipped.
        /// </summary>
        public static void PreTranslateAllTransForms(Type mainForm)
        {
            foreach (Type type in TransObject.AllTypes(typeof(TransForm)))
            {
                if (type == mainForm || type.GetConstructor(Type.EmptyTypes) == null) continue;
                using (TransForm form = (TransForm)Activator.CreateInstance(type))
                {
                    form.Translate();
                }
            }
        }
    }
}
