/*
 * Stores the Data parameter at Path through the main task, with an optional channel, and reports
 * itself asynchronous.
 */
using System.IO;
using System.Text;

namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class StoreDataExecutor : CommandGeneralExecutor
  {
    public StoreDataExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

    public override bool IsAsync => true;

    protected override void ExecuteInternal()
    {
      var path = ParameterValue("Path");
      string channelId;
      // A missing, empty or whitespace ChannelId becomes null.
      if (!TryGetParameterValue("ChannelId", out channelId) || string.IsNullOrWhiteSpace(channelId)) channelId = null;
      var data = ParameterValue("Data");

      // Data is encoded as UTF-16 little-endian without a byte order mark, so "ab" becomes four
      // bytes.
      MainTask.StoreDataAsync(path, channelId, new MemoryStream(Encoding.Unicode.GetBytes(data)));
    }
  }
}
