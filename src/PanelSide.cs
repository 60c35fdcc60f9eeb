/*
 * Defines an internal enum with exactly two values, Left and Right.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ArmorSlots;

internal enum PanelSide
{
	/// <summary>
	/// Left is value 0, so an unset PanelSide defaults to Left.
	/// </summary>
	Left,
	Right
}
