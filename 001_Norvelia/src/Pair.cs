/// <summary>
/// Two values kept together.
/// </summary>
public class Pair<A, B>
{
    public A one;
    public B two;

    public Pair(A one, B two)
    {
        this.one = one;
        this.two = two;
    }
}
