using System;
using System.IO;
using System.Windows.Forms;
using MekmTranslator;
using Xunit;

public class TranslatorTests : IDisposable
{
    readonly string file = Path.GetTempFileName();
    readonly string language = MekmLanguages.LanguageID;

    public class TestForm : TransForm
    {
        public Label lblA = new Label { Name = "lblA", Text = "Hallo" };
        public Label lblB = new Label { Name = "lblB", Text = "~placeholder" };

        public TestForm()
        {
            Text = "Fenster";
            Controls.Add(lblA);
            Controls.Add(lblB);
        }
    }

    class KeyPreview : TransUserControlKeyPreview
    {
        public bool Preview(int msg, Keys key)
        {
            Message m = Message.Create(IntPtr.Zero, msg, (IntPtr)key, IntPtr.Zero);
            return ProcessKeyPreview(ref m);
        }
    }

    public TranslatorTests()
    {
        // Rows are tab-separated under a header naming the key and language columns; line breaks
        // inside a text are stored as a backslash followed by n.
        File.WriteAllText(file, "key\tde\ten\nTestForm.lblA\tHallo\tHello\nTestForm.$this\tFenster\tWindow\nTestForm.Multi\tZeile 1\\nZeile 2\tLine 1\\nLine 2\n");
        // The second argument is the embedded fallback; the file exists, so "Embedded" must not
        // appear in the other tests.
        MekmLanguages.Load(file, "key\tde\ten\nTestForm.lblA\tHallo\tEmbedded\n");
    }

    public void Dispose()
    {
        MekmLanguages.LanguageID = language;
        // Loading an absent path with no embedded data drops this test's table before the file is
        // deleted.
        MekmLanguages.Load(file + ".missing", "");
        File.Delete(file);
    }

    [Fact]
    public void TextComesInTheUiLanguageElseInGerman()
    {
        MekmLanguages.LanguageID = "en";
        Assert.Equal("Hello", TransObject.Translate("TestForm.lblA", "Hallo"));
        Assert.Equal("Line 1\nLine 2", TransObject.Translate("TestForm.Multi", "Zeile 1\nZeile 2"));
        Assert.Equal("Unbekannt", TransObject.Translate("TestForm.Unknown", "Unbekannt"));
        MekmLanguages.LanguageID = "fr";
        // A language without a column falls back to the German text passed in.
        Assert.Equal("Hallo", TransObject.Translate("TestForm.lblA", "Hallo"));
        MekmLanguages.LanguageID = "de";
        Assert.Equal("Hallo", TransObject.Translate("TestForm.lblA", "Hallo"));
    }

    [Fact]
    public void EmbeddedDataIsTheFallbackForAMissingFile()
    {
        MekmLanguages.LanguageID = "en";
        MekmLanguages.Load(file + ".missing", "key\tde\ten\nTestForm.lblA\tHallo\tEmbedded\n");
        Assert.Equal("Embedded", TransObject.Translate("TestForm.lblA", "Hallo"));
    }

    [Fact]
    public void SaveWritesTheKeysMetAndLoadReadsThemBack()
    {
        // An unknown key is recorded, so Save writes it with the tab escaped and an empty English
        // column.
        TransObject.Translate("TestForm.New", "Neu\tmit Tab");
        MekmLanguages.Save();
        MekmLanguages.Load(file);
        MekmLanguages.LanguageID = "en";

        string[] lines = File.ReadAllLines(file);
        Assert.Contains("TestForm.New\tNeu\\tmit Tab\t", lines);
        Assert.Contains("TestForm.Multi\tZeile 1\\nZeile 2\tLine 1\\nLine 2", lines);
        Assert.Equal("Hello", TransObject.Translate("TestForm.lblA", "Hallo"));
    }

    [Fact]
    public void FormTranslationLeavesPlaceholdersAlone()
    {
        MekmLanguages.LanguageID = "en";
        using (TestForm form = new TestForm())
        {
            form.Translate();
            Assert.Equal("Hello", form.lblA.Text);
            // Texts starting with a tilde are left untranslated.
            Assert.Equal("~placeholder", form.lblB.Text);
            // The form's own caption is looked up under the key "$this".
            Assert.Equal("Window", form.Text);
            Assert.Equal("Line 1\nLine 2", form.Translate("Multi", "Zeile 1\nZeile 2"));
        }
    }

    [Fact]
    public void KeyDownPreviewSeesKeyDownAndMayHandleIt()
    {
        using (KeyPreview preview = new KeyPreview())
        {
            Keys seen = Keys.None;
            preview.KeyDownPreview += (s, e) => { seen = e.KeyCode; e.Handled = e.KeyCode == Keys.F5; };

            Assert.True(preview.Preview((int)WindowsMessageDefinition.Wm_Keydown, Keys.F5));
            Assert.Equal(Keys.F5, seen);
            Assert.False(preview.Preview((int)WindowsMessageDefinition.Wm_Syskeydown, Keys.A));
            Assert.Equal(Keys.A, seen);
            seen = Keys.None;
            // Messages other than the two key-down messages do not raise the event.
            Assert.False(preview.Preview(0x0101, Keys.B));
            Assert.Equal(Keys.None, seen);
        }
    }
}
