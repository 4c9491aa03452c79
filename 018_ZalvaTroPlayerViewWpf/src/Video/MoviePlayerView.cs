namespace ZalvaTro.PlayerViewWpf.Video
{
}
