/*
 * Contract exposing a nullable OnTypeSelected event that carries OzTypeArgs.
 */
using System;

namespace Ozeki
{
    public interface IOzTypeSelected
    {
        event EventHandler<OzTypeArgs>? OnTypeSelected;
    }
}
