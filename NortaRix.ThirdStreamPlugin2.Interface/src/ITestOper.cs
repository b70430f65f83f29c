/*
 * Contract with one parameterless, void Test operation.
 */
namespace NortaRix.ThirdStreamPlugin2.Interface;

public interface ITestOper
{
	void Test();
}
