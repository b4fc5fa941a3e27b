/*
 * Contract for any object that reports its progress as a float through GetProgress.
 */
namespace ShaderControl 
{
	public interface IShaderControl
	{
		float GetProgress();
	}
}
