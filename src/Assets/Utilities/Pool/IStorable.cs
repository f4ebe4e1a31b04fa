namespace Assets.Utilities.Pool {
    /// <summary>
    /// A pooled object's way back to its pool.
    /// </summary>
    public interface IStorable {
        void Store ();
    }
}
