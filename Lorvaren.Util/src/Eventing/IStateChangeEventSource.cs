using System;

namespace Lorvaren.Util.Eventing
{
    public interface IStateChangeEventSource<out TEvent>
    {
        event Action<TEvent> StateChanged;
    }
}
