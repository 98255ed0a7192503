using System;
using ControlIO.Plugins;
using Xunit;

namespace ControlIO.Tests.PluginSamples
{
    /// <summary>
    /// A plugin as a plugin assembly would write it: sockets declared in Initialize.
    /// </summary>
    [Name("Sample")]
    public class SamplePlugin : CustomNode
    {
        public override void Initialize()
        {
            AddInput(new SocketBitInput { Label = "IN" });
            AddInput(new SocketDoubleInput { Label = "K" });
            AddOutput(new SocketBitOutput { Label = "Q" });
        }
    }

    [Name("SampleAsync")]
    public class SampleAsyncPlugin : CustomNodeAsync
    {
    }
}

namespace ControlIO.Tests
{
    using ControlIO.Tests.PluginSamples;

    public class PluginContractTests
    {
        /// <summary>
        /// The host finds a plugin class again by comparing these strings with the loaded
        /// assembly's FullName up to the first comma and with the type's FullName.
        /// </summary>
        [Fact]
        public void IdentityStringsMatchWhatTheLoaderCompares()
        {
            BaseCustomNode plugin = new SamplePlugin();
            Type type = typeof(SamplePlugin);
            string assemblyFullName = type.Assembly.FullName;

            Assert.Equal(type.FullName, plugin.GetPluginClassFull());
            Assert.Equal(type.FullName, plugin.ToString());
            Assert.Equal(assemblyFullName.Substring(0, assemblyFullName.IndexOf(",")), plugin.GetAssemblyFileName());
            Assert.Equal("SamplePlugin", plugin.GetPluginClassName());
        }

        /// <summary>
        /// Reinitialize on undo/redo clears the sockets and runs Initialize again.
        /// </summary>
        [Fact]
        public void ClearSocketsThenInitializeLeavesOneSetOfSockets()
        {
            SamplePlugin plugin = new SamplePlugin();
            plugin.Initialize();

            plugin.ClearSockets();
            plugin.Initialize();

            Assert.Collection(plugin.Inputs,
                s => Assert.IsType<SocketBitInput>(s),
                s => Assert.IsType<SocketDoubleInput>(s));
            Assert.IsType<SocketBitOutput>(Assert.Single(plugin.Outputs));
        }

        /// <summary>
        /// The loader tests IsSubclassOf(CustomNode) first, so an async plugin must not derive
        /// from CustomNode or it would be registered as a synchronous one.
        /// </summary>
        [Fact]
        public void AsyncPluginIsNotACustomNode()
        {
            Assert.False(typeof(SampleAsyncPlugin).IsSubclassOf(typeof(CustomNode)));
            Assert.True(typeof(SampleAsyncPlugin).IsSubclassOf(typeof(BaseCustomNode)));
        }
    }
}
