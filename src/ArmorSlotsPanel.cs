using System;
using GUIFramework;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ArmorSlots;

internal enum PanelSide
{
	Left,
	Right
}
