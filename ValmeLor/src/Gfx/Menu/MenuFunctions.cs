/*
 * Declares the callback delegate types that menu controls invoke, either parameterless or taking
 * one int selection, index or value.
 */
using Microsoft.Xna.Framework;

namespace ValmeLor.Gfx.Menu
{
	public delegate void ButtonFunction();
	public delegate void ButtonFunctionSelect(int selection);
	public delegate void ButtonGridFunction(int buttonPressed);
	public delegate void SlideSelectorFunction(int selection);
	public delegate void SliderFunction(int value);
}
