namespace Beldevo.Brabetra.Client
{
    public partial class TiffPreviewNew
    {
        /// <summary>getThumbImage2: composes the thumbnail as getThumbImage does.</summary>
        private void ComposeThumbImage2()
        {
            ComposeThumbImage();
        }
    }
}
