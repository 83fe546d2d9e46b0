/*
 * Five text case styles; Raw comes first, so a default-initialised value is Raw (0).
 */
namespace Valtanix.Utility {
    public enum TextCaseFormat {
        Raw,
        UpperCase,
        LowerCase,
        SentenceCase,
        TitleCase
    }
}
