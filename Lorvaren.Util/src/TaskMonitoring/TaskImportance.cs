/*
 * Declares a two-valued importance enum with Low and High.
 */
namespace Lorvaren.Util.TaskMonitoring
{
    public enum TaskImportance
    {
        /// <summary>
        /// As value 0, Low is the default for uninitialized fields.
        /// </summary>
        Low,
        High
    }
}
