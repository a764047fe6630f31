using System.Collections.Generic;

namespace DraviNor.Model
{
    /// <summary>
    /// An SMS command of the panel. Each text is keyed by language ("pl", "en"); Format is a
    /// string.Format pattern whose {0} is the user code.
    /// </summary>
    public class Command
    {
        /// <summary>
        /// Shown in the command list (by ToString) for the language chosen by SetLang.
        /// </summary>
        public Dictionary<string, string> Name { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Hint { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// The command text without the code, offered for editing.
        /// </summary>
        public Dictionary<string, string> FormatShort { get; set; } = new Dictionary<string, string>();
        public Dictionary<string, string> Format { get; set; } = new Dictionary<string, string>();
        /// <summary>
        /// The user may send it by hand from the system commands screen.
        /// </summary>
        public bool ManualSend { get; set; }

        string lang = "en";

        /// <summary>
        /// Chooses the language of ToString and returns this command.
        /// </summary>
        public Command SetLang(string lang)
        {
            this.lang = lang;
            return this;
        }

        public override string ToString()
        {
            return Name.TryGetValue(lang, out var name) || Name.TryGetValue("en", out name) ? name : base.ToString();
        }
    }
}
