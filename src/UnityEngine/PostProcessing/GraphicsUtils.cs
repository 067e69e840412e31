namespace UnityEngine.PostProcessing
{
    public static class GraphicsUtils
    {
        /// <summary>
        /// Destroys at the end of the frame while playing; outside play mode there is no frame end,
        /// so the object goes at once.
        /// </summary>
        public static void Destroy(Object obj)
        {
            if (obj == null)
                return;

            if (Application.isPlaying)
                Object.Destroy(obj);
            else
                Object.DestroyImmediate(obj);
        }
    }
}
