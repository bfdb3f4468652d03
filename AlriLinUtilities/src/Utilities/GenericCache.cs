/*
 * Holds one shared Func<T> slot per type argument; it stays null until assigned.
 */
using System;
using UnityEngine;

namespace AlriLin.Utilities
{
    public static class GenericCache<T>
    {
        public static Func<T> Cache;
    }
}
