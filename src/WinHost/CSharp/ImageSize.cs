namespace WinHost.CSharp
{
    public enum ImageSize
    {
        Small,
        Large,
    }
}
