// Stand-in for the Decal plug-in host (see README.md): the game's world as a plain object graph
// that loads from a world file, and the host's side that raises the chat events.
namespace Decal.Adapter
{
    using System;
    using System.IO;
    using System.Xml.Serialization;
    using Decal.Adapter.Wrappers;
    using Decal.Filters;

    [XmlRoot("World")]
    public class CoreManager
    {
        public CharacterFilter CharacterFilter { get; set; }

        public WorldFilter WorldFilter { get; set; }

        public FileService FileService { get; set; }

        /// <summary>
        /// A line the game writes in the chat box.
        /// </summary>
        public event EventHandler<ChatTextInterceptEventArgs> ChatBoxMessage;

        /// <summary>
        /// A line the user types.
        /// </summary>
        public event EventHandler<ChatParserInterceptEventArgs> CommandLineText;

        public static CoreManager Load(string worldFile)
        {
            using (FileStream stream = new FileStream(worldFile, FileMode.Open))
            {
                return (CoreManager) new XmlSerializer(typeof(CoreManager)).Deserialize(stream);
            }
        }

        /// <summary>
        /// The file service is the one filter this host holds.
        /// </summary>
        public T Filter<T>() where T : class
        {
            return this.FileService as T;
        }

        /// <summary>
        /// The game writes text in the chat box. Returns whether a plug-in ate it.
        /// </summary>
        public bool WriteChat(string text)
        {
            ChatTextInterceptEventArgs e = new ChatTextInterceptEventArgs(text);
            this.ChatBoxMessage?.Invoke(this, e);
            return e.Eat;
        }

        /// <summary>
        /// The user types text. Returns whether a plug-in ate it, so the game never sees it.
        /// </summary>
        public bool TypeText(string text)
        {
            ChatParserInterceptEventArgs e = new ChatParserInterceptEventArgs(text);
            this.CommandLineText?.Invoke(this, e);
            return e.Eat;
        }
    }

    public class EatableEventArgs : EventArgs
    {
        public EatableEventArgs(string text)
        {
            this.Text = text;
        }

        public string Text { get; private set; }

        public bool Eat { get; set; }
    }

    public class ChatTextInterceptEventArgs : EatableEventArgs
    {
        public ChatTextInterceptEventArgs(string text) : base(text)
        {
        }
    }

    public class ChatParserInterceptEventArgs : EatableEventArgs
    {
        public ChatParserInterceptEventArgs(string text) : base(text)
        {
        }
    }
}
