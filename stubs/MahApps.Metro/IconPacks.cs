// Stand-in for MahApps.Metro's icon packs, which are not served here: each kind the app's XAML
// names is shown as a plain Unicode glyph.
using System;
using System.Windows.Controls;
using System.Windows.Markup;

namespace MahApps.Metro.IconPacks
{
    public enum PackIconModernKind
    {
        Check,
        Close
    }

    public enum PackIconMaterialKind
    {
        Close,
        CogOutline,
        ContentImport,
        ContentSave,
        ContentSaveOutline,
        Ethernet,
        HelpCircleOutline,
        WrenchOutline
    }

    internal static class Glyphs
    {
        public static string Of(string kind)
        {
            switch (kind)
            {
                case "Check": return "\u2714";
                case "Close": return "\u2716";
                case "CogOutline": return "\u2699";
                case "ContentImport": return "\u21E5";
                case "ContentSave":
                case "ContentSaveOutline": return "\U0001F4BE";
                case "Ethernet": return "\u2637";
                case "HelpCircleOutline": return "?";
                case "WrenchOutline": return "\U0001F527";
                default: return kind;
            }
        }
    }

    public class PackIconModern : ContentControl
    {
        private PackIconModernKind kind;

        public PackIconModernKind Kind
        {
            get { return kind; }
            // The library's PackIconModern draws the kind as a vector path; this stub sets Content
            // to a text glyph instead.
            set { kind = value; Content = Glyphs.Of(value.ToString()); }
        }
    }

    /// <summary>
    /// {iconPacks:Material Kind}: a TextBlock holding the kind's glyph, as a Button's content.
    /// </summary>
    public class MaterialExtension : MarkupExtension
    {
        public MaterialExtension()
        {
        }

        public MaterialExtension(PackIconMaterialKind kind)
        {
            Kind = kind;
        }

        [ConstructorArgument("kind")]
        public PackIconMaterialKind Kind { get; set; }

        /// <summary>
        /// The library's extension gives a PackIconMaterial vector icon; this stub gives a
        /// TextBlock, and a kind without a glyph shows its name.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new TextBlock { Text = Glyphs.Of(Kind.ToString()) };
        }
    }
}
