/*
 * Holds the IThirdStreamService passed to the constructor and exposes it read-only; Dispose has no
 * body.
 */
using System;

namespace NortaRix.ThirdStreamPlugin2.Interface;

public class Agent : IDisposable
{
    public Agent(IThirdStreamService service)
    {
        ThirdStreamService = service;
    }

    public IThirdStreamService ThirdStreamService { get; private set; }

    public void Dispose()
    {
    }
}
