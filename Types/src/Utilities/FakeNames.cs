/*
 * Fixed mapping from command and property type names to short "On…" and "Prop…" labels, for
 * example "BooleanCommand" to "OnBool".
 */
using System.Collections.Generic;

namespace Utilities
{
    public class FakeNames
    {
        /// <summary>
        /// All members are static, so this instance constructor is not needed to use the mapping.
        /// </summary>
        public FakeNames() { }
        /// <summary>
        /// Only used for redundant node messagering
        /// </summary>
        public static Dictionary<string, string> some = new Dictionary<string, string>()
        {
            { "BooleanCommand","OnBool" },
            { "StringCommand","OnString" },
            { "TemplateCommand","OnTemplate" },
            { "IntegerCommand","OnInteger" },
            { "BooleanProperty","PropBool" },
            { "StringProperty","PropString" },
            { "TemplateProperty","PropTemplate" },
            { "IntegerProperty","PropInteger" },
        };
    }
}
