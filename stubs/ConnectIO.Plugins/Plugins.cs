// Stand-in for the host program's plug-in API (namespace ConnectIO.Plugins), which no registry serves:
// only what the two Arduino nodes call and what a host's part needs to drive them. It is not the host:
// there is no graph of links, no threads, no scheduler and no plug-in loader here.
using System;
using System.Collections.Generic;

namespace ConnectIO.Plugins
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CategoryAttribute : Attribute
    {
        public CategoryAttribute(string category) { Category = category; }
        public string Category { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class NameAttribute : Attribute
    {
        public NameAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DocumentationAttribute : Attribute
    {
        public DocumentationAttribute(string documentation) { Documentation = documentation; }
        public string Documentation { get; }
    }

    /// <summary>A node's socket, known to the host by its label.</summary>
    public abstract class Socket
    {
        protected Socket(string label) { Label = label; }
        public string Label { get; }
    }

    public abstract class Socket<T> : Socket
    {
        protected Socket(string label) : base(label) { }
        public T Value { get; set; }
    }

    /// <summary>An input: the host sets IsLinked and Value for a link from another node's output.</summary>
    public abstract class SocketInput<T> : Socket<T>
    {
        protected SocketInput(string label) : base(label) { }
        public bool IsLinked { get; set; }
    }

    public sealed class SocketBitInput : SocketInput<bool> { public SocketBitInput(string label) : base(label) { } }
    public sealed class SocketFloatInput : SocketInput<float> { public SocketFloatInput(string label) : base(label) { } }
    public sealed class SocketStringInput : SocketInput<string> { public SocketStringInput(string label) : base(label) { } }
    public sealed class SocketBitOutput : Socket<bool> { public SocketBitOutput(string label) : base(label) { } }
    public sealed class SocketFloatOutput : Socket<float> { public SocketFloatOutput(string label) : base(label) { } }

    /// <summary>
    /// A node whose UpdateAsync the host's loop calls while IsRunning is set; Update runs every cycle.
    /// </summary>
    public abstract class CustomNodeAsync
    {
        private readonly List<Socket> sockets = new List<Socket>();

        /// <summary>The node's sockets in creation order.</summary>
        public IReadOnlyList<Socket> Sockets => sockets;

        public bool IsRunning { get; private set; }

        public abstract void Initialize();
        public abstract void Update(long cycleTime);
        public abstract void UpdateAsync(long cycleTime);
        public abstract void Reset();
        public abstract void Destroy();

        public void Start() { IsRunning = true; }
        public void Stop() { IsRunning = false; }

        protected SocketBitInput CreateSocketBitInput(string label) => Add(new SocketBitInput(label));
        protected SocketBitOutput CreateSocketBitOutput(string label) => Add(new SocketBitOutput(label));
        protected SocketFloatInput CreateSocketFloatInput(string label) => Add(new SocketFloatInput(label));
        protected SocketFloatOutput CreateSocketFloatOutput(string label) => Add(new SocketFloatOutput(label));
        protected SocketStringInput CreateSocketStringInput(string label) => Add(new SocketStringInput(label));

        private T Add<T>(T socket) where T : Socket
        {
            sockets.Add(socket);
            return socket;
        }
    }
}
