namespace ScreencastRecorder
{
    /// <summary>
    /// This is an interpretation of the Singleton design pattern.
    /// Makes this thing global.
    /// </summary>
    static class PreviewHolder
    {
        /// <summary>
        /// Null until SetPreviewer runs; only one previewer is held, and a later call replaces it.
        /// </summary>
        private static IPreviewCreator pc = null;

        public static void SetPreviewer(IPreviewCreator p)
        {
            pc = p;
        }

        /// <summary>
        /// Throws NullReferenceException if no previewer has been set.
        /// </summary>
        public static void ShowPreview(string fileName)
        {
            pc.ShowPreview(fileName);
        }
    }
}
