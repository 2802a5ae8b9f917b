/*
 * Event data that carries a single prop, set once at construction.
 */
using System;

namespace ZenriVel.Preview;
public class PropEventArgs : EventArgs {
    public PropEventArgs( PropClass prop ) {
        Prop = prop;
    }

    public PropClass Prop { get; }
}
