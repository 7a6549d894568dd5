/// <summary>
/// Contract for objects a Pool owns, exposing a write-only owner and a read-only pooled flag.
/// </summary>
public interface IPoolable
{
    Pool OwningPool { set; }
    bool IsPooled { get; }
    void OffPool();
    void OnPool();
    void PoolObject();
}
