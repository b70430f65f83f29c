/*
 * Disposable contract that exposes a read-only Agent and a read-only IThirdStream.
 */
using System;

namespace NortaRix.ThirdStreamPlugin2.Interface
{
    public interface IAgentHolder: IDisposable
    {
        Agent Agent { get; }
        IThirdStream ThirdStream { get; }
    }
}
