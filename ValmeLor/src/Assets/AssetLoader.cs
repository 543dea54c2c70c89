/*
 * Declares AssetLoader, a parameterless delegate type with no return value.
 */
namespace ValmeLor.Assets
{
	public delegate void AssetLoader();
}
