using System;

namespace Lorvaren.Util.Threading
{
    /// <summary>
    /// Something that runs a cycle repeatedly in the background between a start and a stop.
    /// </summary>
    public interface IBackgroundProcessor : IDisposable
    {
    }
}
