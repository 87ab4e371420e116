namespace Lorvaren.SoftVis.Diagramming.Implementation.Persistence
{
    /// <summary>
    /// Leaves default values out of saved diagrams: they are written as null, which the
    /// serializer omits, and are read back as the default.
    /// </summary>
    public static class SerializationHelper
    {
        public static string SerializeString(string value) => string.IsNullOrEmpty(value) ? null : value;

        public static bool? SerializeBool(bool value) => value ? true : (bool?)null;
    }
}
