/*
 * Integration test contract with separate setup and test-run entry points.
 */
namespace BrivaTec.Framework.Testing
{
    public interface IIntegrationTest
    {
        public void Setup();
        public void RunTest();
    }
}
