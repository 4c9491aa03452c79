/*
 * Directive kinds for markup. LeftBrace is 0, the default, and Error comes last.
 */
namespace ZalvaTro.Download.Markup
{
    public enum DirectiveType
    {
        LeftBrace,
        RightBrace,
        Newline,
        Now,
        Var,
        Prop,
        Url,
        Env,
        Row,
        Band,
        Rows,
        Bands,
        Page,
        Pages,
        Res,
        Error
    }
}
