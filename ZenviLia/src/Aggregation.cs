/*
 * Declares an abstract operation whose Apply turns a Tin into a Tout.
 */
namespace ZenviLia
{
    public abstract class Aggregation<Tin, Tout>
    {
        public abstract Tout Apply(Tin source);
    }
}
