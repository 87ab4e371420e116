namespace Lorvaren.Util
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// Casts the object to the given type; a null stays null.
        /// </summary>
        public static T CastTo<T>(this object obj) => (T)obj;

        public static Maybe<T> TryCastTo<T>(this object obj) => obj is T t ? Maybe.Create(t) : Maybe<T>.Nothing;
    }
}
