namespace NortaRix.ThirdStreamPlugin2.Interface;

/// <summary>
/// Empty implementation; calling Test has no effect.
/// </summary>
public class TestOperImpl : ITestOper
{
    public void Test()
    {
    }
}
