/*
 * Contract for retrieving a custom font for a player context as a string, with synchronous and
 * task-based variants.
 */
using System.Threading.Tasks;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ZalvaTro.UtilWpf.ViewModels.Fonts;

public interface IFontDownloader
{
    public string Retrieve(CustomFont font, IPlayerContext context);
    public Task<string> RetrieveAsync(CustomFont font, IPlayerContext context);
}
