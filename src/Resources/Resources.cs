namespace Resources
{
    public class Resources
    {
        public static string CommentSummaryRequired { get { return "Zadejte předmět komentáře."; } }
        public static string CommentSummaryLong { get { return "Předmět může mít nejvýše 50 znaků."; } }
        public static string CommentSummaryLabel { get { return "Předmět"; } }
        public static string CommentContentLabel { get { return "Text"; } }
        public static string CommentContentRequired { get { return "Zadejte text komentáře."; } }
        public static string CommentContentLong { get { return "Text může mít nejvýše 300 znaků."; } }
        public static string PhotoNameRequired { get { return "Zadejte název fotografie."; } }
        public static string PhotoNameLong { get { return "Název musí mít 2 až 30 znaků."; } }
    }
}
