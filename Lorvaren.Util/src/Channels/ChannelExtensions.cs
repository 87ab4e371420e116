// The namespace is imported by AsyncEnumerableExtensions and ReferencingSymbolFinder; what they read from
// channels (ReadAllAsync) comes with System.Threading.Channels itself.
namespace Lorvaren.Util.Channels
{
}
