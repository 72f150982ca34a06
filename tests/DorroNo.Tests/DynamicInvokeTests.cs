using System.Reflection;
using System.Threading;
using IXVEVO.SupportFramework.Common.Utilities;
using Xunit;

namespace DorroNo.Tests
{
    /// <summary>
    /// An unsigned class with the form of the library's ShowProgressForMethod: it answers when it is loaded
    /// </summary>
    public class UnsignedViewerExtensions
    {
        /// <summary>
        /// The signature matches the real method, so only the check on the assembly can refuse the
        /// call.
        /// </summary>
        public bool ShowProgressForMethod(string method, string title, string description)
        {
            return true;
        }
    }

    public class DynamicInvokeTests
    {
        [Fact]
        public void RefusesAnUnsignedAssemblyButRecordsTheParameters()
        {
            // the first call reads the DynamicInvoke debug switch under the Windows folder, which Mono has not got:
            // take the answer of a machine without the switch
            typeof(DynamicInvoke).GetField("debugLogFlag", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
            object[] parameters = new object[] { "method", "title", "description" };

            object result = DynamicInvoke.Invoke(typeof(UnsignedViewerExtensions).Assembly.Location, typeof(UnsignedViewerExtensions).FullName, "ShowProgressForMethod", parameters, null, true);

            // Null means the call was refused; the method, which returns true, never ran.
            Assert.Null(result);
            // LastParameterSet is keyed by managed thread id. It keeps the parameters even when
            // the call is refused.
            Assert.Equal(parameters, (object[])DynamicInvoke.LastParameterSet[Thread.CurrentThread.ManagedThreadId]);
        }
    }
}
