/*
 * Fixed Czech texts for the comment and photo forms: field labels and validation messages, each a
 * static property that returns the same string.
 */
namespace Resources
{
    public class Resources
    {
        public static string CommentSummaryRequired => "Zadejte předmět komentáře.";
        public static string CommentSummaryLong => "Předmět může mít nejvýše 50 znaků.";
        public static string CommentSummaryLabel => "Předmět";
        public static string CommentContentLabel => "Text";
        public static string CommentContentRequired => "Zadejte text komentáře.";
        public static string CommentContentLong => "Text může mít nejvýše 300 znaků.";
        public static string PhotoNameRequired => "Zadejte název fotografie.";
        public static string PhotoNameLong => "Název musí mít 2 až 30 znaků.";
    }
}
