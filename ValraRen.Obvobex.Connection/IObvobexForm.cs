namespace ValraRen.Obvobex.Connection
{
    /// <summary>
    /// <para>A top level Obvobex window that overlays (Plexiglass, preview) can bring back to the front.</para>
    /// </summary>
    public interface IObvobexForm
    {
        void SmoothActivate();
    }
}
