// Stand-in for the browser page of H5.Core.dom: window, location, timers, console, document and elements.
#pragma warning disable CS8981 // lower-case names are the page's own names
using System.Collections.Concurrent;

namespace H5.Core
{
    public static partial class dom
    {
        public static Location location => window.location;

        public static class window
        {
            private static readonly ConcurrentDictionary<double, Timer> _timers = new ConcurrentDictionary<double, Timer>();
            private static long _lastTimerId;

            public static Location location { get; } = new Location();

            /// <summary>
            /// Runs fn once (with null) after ms milliseconds on the thread pool; returns the id for clearTimeout.
            /// </summary>
            public static double setTimeout(Action<object> fn, int ms)
            {
                double id = Interlocked.Increment(ref _lastTimerId);
                // The callback runs on a thread-pool thread, possibly at the same time as other
                // code, unlike a browser, which runs timers one at a time on the page's event
                // loop.
                var timer = new Timer(_ =>
                {
                    if (_timers.TryRemove(id, out var self))
                    {
                        self.Dispose();
                        try
                        {
                            fn(null);
                        }
                        catch (Exception e)
                        {
                            console.error("setTimeout callback failed", e);
                        }
                    }
                });
                _timers[id] = timer;
                timer.Change(Math.Max(ms, 0), Timeout.Infinite);
                return id;
            }

            public static void clearTimeout(double id)
            {
                if (_timers.TryRemove(id, out var timer))
                {
                    timer.Dispose();
                }
            }
        }

        public class Location
        {
            private readonly object _lock = new object();
            private Uri _uri = new Uri("http://localhost/");

            /// <summary>
            /// Setting it resolves a relative address against the current one, as a browser does.
            /// </summary>
            public string href
            {
                get => Current.AbsoluteUri;
                set
                {
                    lock (_lock)
                    {
                        // Only the stored address changes, unlike a browser, which loads the new
                        // page.
                        _uri = new Uri(_uri, value);
                    }
                }
            }

            public string origin => Current.GetLeftPart(UriPartial.Authority);

            public string host => Current.Authority;

            public string pathname => Current.AbsolutePath;

            public string hash => Current.Fragment;

            private Uri Current
            {
                get
                {
                    lock (_lock)
                    {
                        return _uri;
                    }
                }
            }
        }

        public static class console
        {
            public static void log(object message)
            {
                Console.Error.WriteLine(message);
            }

            public static void error(params object[] values)
            {
                Console.Error.WriteLine(string.Join(" ", values ?? new object[] { null }));
            }
        }

        public static class document
        {
            public static HTMLElement body { get; } = new HTMLElement { isConnected = true };
        }

        public class DOMTokenList
        {
            private readonly HashSet<string> _tokens = new HashSet<string>();

            /// <summary>
            /// Accepts any token, even an empty one or one with spaces, unlike a browser, which
            /// throws for those.
            /// </summary>
            public void add(params string[] tokens)
            {
                lock (_tokens)
                {
                    _tokens.UnionWith(tokens);
                }
            }

            public void remove(params string[] tokens)
            {
                lock (_tokens)
                {
                    _tokens.ExceptWith(tokens);
                }
            }

            public bool contains(string token)
            {
                lock (_tokens)
                {
                    return _tokens.Contains(token);
                }
            }
        }

        public class CSSStyleDeclaration
        {
            public string minHeight { get; set; }

            public string height { get; set; }
        }

        public class HTMLElement
        {
            private static readonly object _treeLock = new object();
            private readonly List<HTMLElement> _children = new List<HTMLElement>();
            private readonly Dictionary<string, string> _attributes = new Dictionary<string, string>();

            public DOMTokenList classList { get; } = new DOMTokenList();

            public CSSStyleDeclaration style { get; } = new CSSStyleDeclaration();

            public HTMLElement parentElement { get; private set; }

            public bool isConnected { get; internal set; }

            public int scrollHeight { get; set; }

            public string innerHTML { get; set; } = "";

            public event Action Mounted;

            public event Action Removed;

            public void setAttribute(string name, string value)
            {
                lock (_attributes)
                {
                    // The name is stored as given, unlike a browser's HTML element, which
                    // lowercases it, so getAttribute here must use the same case.
                    _attributes[name] = value;
                }
            }

            public string getAttribute(string name)
            {
                lock (_attributes)
                {
                    return _attributes.TryGetValue(name, out var value) ? value : null;
                }
            }

            /// <summary>
            /// Adds the child; when this element is on the page, the child and its descendants get mounted.
            /// </summary>
            public HTMLElement appendChild(HTMLElement child)
            {
                // Appending an element to itself or to one of its descendants is not refused here,
                // unlike a browser, which throws a HierarchyRequestError.
                child.remove();
                List<HTMLElement> mounted;
                lock (_treeLock)
                {
                    child.parentElement = this;
                    _children.Add(child);
                    mounted = isConnected ? child.SetConnected(true) : new List<HTMLElement>();
                }
                foreach (var element in mounted)
                {
                    element.OnMounted();
                    element.Mounted?.Invoke();
                }
                return child;
            }

            /// <summary>
            /// Detaches the element; when it was on the page, it and its descendants get removed.
            /// </summary>
            public void remove()
            {
                List<HTMLElement> removed;
                lock (_treeLock)
                {
                    if (parentElement is null)
                    {
                        return;
                    }
                    parentElement._children.Remove(this);
                    parentElement = null;
                    removed = isConnected ? SetConnected(false) : new List<HTMLElement>();
                }
                foreach (var element in removed)
                {
                    element.Removed?.Invoke();
                }
            }

            protected virtual void OnMounted()
            {
            }

            private List<HTMLElement> SetConnected(bool connected)
            {
                var changed = new List<HTMLElement> { this };
                for (int i = 0; i < changed.Count; i++)
                {
                    changed[i].isConnected = connected;
                    changed.AddRange(changed[i]._children);
                }
                return changed;
            }
        }

        public class HTMLIFrameElement : HTMLElement
        {
            public Action<Event> onload { get; set; }

            public IFrameWindow contentWindow { get; private set; }

            public IFrameDocument contentDocument => contentWindow?.document;

            /// <summary>
            /// A mounted frame gets a fresh window and document, then its onload runs.
            /// </summary>
            protected override void OnMounted()
            {
                contentWindow = new IFrameWindow();
                // Fires synchronously inside the appendChild call that mounted the frame, while a
                // browser fires load later as a separate task.
                onload?.Invoke(new Event("load"));
            }
        }

        public class IFrameWindow
        {
            public IFrameDocument document { get; } = new IFrameDocument();

            public Action<Event> onload { get; set; }

            public Action<Event> onfocus { get; set; }
        }

        public class IFrameDocument
        {
            public HTMLElement body { get; } = new HTMLElement();

            /// <summary>
            /// Appends the markup to body.innerHTML; body.scrollHeight becomes 20 per written line.
            /// </summary>
            public void write(string markup)
            {
                lock (body)
                {
                    body.innerHTML += markup;
                    body.scrollHeight = body.innerHTML.Split('\n').Length * 20;
                }
            }
        }

        public class Event
        {
            public Event(string type)
            {
                this.type = type;
            }

            public string type { get; set; }
        }

        public class MessageEvent : Event
        {
            public MessageEvent(string type, string data) : base(type)
            {
                this.data = data;
            }

            public string data { get; set; }
        }
    }
}
