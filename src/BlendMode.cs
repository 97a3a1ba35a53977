/*
 * Declares six blend modes, each pinned to an explicit integer from 0 to 5.
 */
using UnityEngine;

public enum BlendMode
{
    Copy = 0,

    Multiply = 1,

    MultiplyDouble = 2,

    Add = 3, 

    AddSmoooth = 4,

    Blend = 5,
}
