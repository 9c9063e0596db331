/*
 * Lists two collection types: public is 0 and social is 1.
 */
namespace SolteLor
{
    public enum CollectionType
    {
        COLLECTION_PUBLIC = 0,
        COLLECTION_SOCIAL = 1,
    }
}
