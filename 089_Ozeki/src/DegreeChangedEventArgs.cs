/*
 * Carries a rotation degree as event data that cannot be changed after construction.
 */
using System;
namespace Ozeki;

public class DegreeChangedEventArgs : EventArgs
{
    public int Degree { get; private set; }
    public DegreeChangedEventArgs(int degree)
    {
        Degree = degree;
    }
}
