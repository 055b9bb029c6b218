// Stands in for the Facebook SDK (Facebook.Unity): the game only names the namespace, which needs one type to exist.
namespace Facebook.Unity
{
    public static class FB
    {
    }
}
