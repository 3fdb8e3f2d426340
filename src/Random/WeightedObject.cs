/*
 * Pairs any object with a weight of any type, as a mutable struct with public fields.
 */
namespace Ixmeno.Random
{
    public struct WeightedObject<TObject, TWeight>
    {
        public TObject Object;
        public TWeight Weight;

        public WeightedObject(TObject obj, TWeight weight)
        {
            Object = obj;
            Weight = weight;
        }
    }
}
