// Stands in for inkle's ink runtime (Ink.Runtime). It does not read compiled ink: it is a plain
// interpreter of the small JSON story format the README describes, with only the members the
// game's scripts call.
//
// { "variables": { "NAME": value, ... },            value: string, bool, number or {"list": [...]}
//   "knots": { "Knot": [ item, ... ], ... } }        the story starts at the first knot
// item: "text #tag #tag"                              one line; {NAME} prints a variable
//       { "set": { "NAME": value } }                  assigns, fires observers ("$0": function argument)
//       { "choices": [ { "text": "...", "divert": "Knot" } ] }   stops the flow and offers choices
//       { "divert": "Knot", "when": "True" }          jumps (with "when", only if the knot's argument matches)
// The flow ends where a knot runs out.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace Ink.Runtime
{
    public class Story
    {
        public delegate void VariableObserver(string variableName, object newValue);

        private readonly JObject _knots;
        private readonly JObject _initialVariables;
        private readonly Dictionary<string, VariableObserver> _observers = new Dictionary<string, VariableObserver>();

        // The flow's position: the item about to run, and the argument the knot was entered with.
        internal string knot;
        internal int index;
        internal string argument;
        internal readonly Dictionary<string, object> variables = new Dictionary<string, object>();

        public VariablesState variablesState { get; }
        public StoryState state { get; }
        public string currentText { get; internal set; }
        public List<string> currentTags { get; internal set; }
        public List<Choice> currentChoices { get; private set; }

        public Story(string json)
        {
            JObject root = JObject.Parse(json);
            _knots = (JObject)root["knots"];
            _initialVariables = (JObject)root["variables"] ?? new JObject();
            variablesState = new VariablesState(this);
            state = new StoryState(this);
            ResetState();
        }

        // Whether a line comes before the next choices or the end, looking past sets and diverts
        // without running them.
        public bool canContinue
        {
            get
            {
                (string, int, string) at = (knot, index, argument);
                while (Item(at) is JObject item && item["choices"] == null)
                {
                    at = Next(at, item);
                }
                return Item(at)?.Type == JTokenType.String;
            }
        }

        public void ResetState()
        {
            variables.Clear();
            foreach (var variable in _initialVariables.Properties())
            {
                variables[variable.Name] = ToValue(variable.Value);
            }
            currentText = "";
            currentTags = new List<string>();
            Go(_knots.Properties().First().Name, null);
            SettleUnlessLineAhead();
        }

        public string Continue()
        {
            if (!canContinue)
            {
                throw new InvalidOperationException("The story cannot continue");
            }
            Settle();
            string[] parts = (" " + (string)Current()).Split(" #");
            index++;
            currentText = Substitute(parts[0].Trim());
            currentTags = parts.Skip(1).Select(tag => tag.Trim()).Where(tag => tag.Length > 0).ToList();
            SettleUnlessLineAhead();
            return currentText;
        }

        public void ChooseChoiceIndex(int choiceIdx)
        {
            Go(currentChoices[choiceIdx].divert, null);
            SettleUnlessLineAhead();
        }

        public void ChoosePathString(string path, bool resetCallstack = true, params object[] arguments)
        {
            string arg = arguments != null && arguments.Length > 0
                ? Convert.ToString(arguments[0], CultureInfo.InvariantCulture)
                : null;
            Go(path, arg);
            SettleUnlessLineAhead();
        }

        // Runs the knot's sets only, "$0" standing for the first argument; the flow does not move.
        public object EvaluateFunction(string functionName, params object[] arguments)
        {
            foreach (JToken item in Knot(functionName))
            {
                if (item is JObject obj && obj["set"] != null)
                {
                    Assign((JObject)obj["set"], arguments);
                }
            }
            return null;
        }

        public void ObserveVariable(string variableName, VariableObserver observer)
        {
            _observers.TryGetValue(variableName, out VariableObserver existing);
            _observers[variableName] = existing + observer;
        }

        public void RemoveVariableObserver(VariableObserver observer, string specificVariableName)
        {
            if (_observers.TryGetValue(specificVariableName, out VariableObserver existing))
            {
                _observers[specificVariableName] = existing - observer;
            }
        }

        internal void SetVariable(string variableName, object value)
        {
            variables[variableName] = value;
            if (_observers.TryGetValue(variableName, out VariableObserver observer) && observer != null)
            {
                observer(variableName, value);
            }
        }

        private JArray Knot(string name)
        {
            if (!(_knots[name] is JArray items))
            {
                throw new ArgumentException("The story has no knot named " + name);
            }
            return items;
        }

        private JToken Current()
        {
            return Item((knot, index, argument));
        }

        private JToken Item((string knot, int index, string argument) at)
        {
            JArray items = Knot(at.knot);
            return at.index < items.Count ? items[at.index] : null;
        }

        // The position after a set or a divert; a divert taken enters its knot with no argument.
        private static (string, int, string) Next((string knot, int index, string argument) at, JObject item)
        {
            bool taken = item["divert"] != null && (item["when"] == null || item["when"].ToString() == at.argument);
            return taken ? ((string)item["divert"], 0, null) : (at.knot, at.index + 1, at.argument);
        }

        private void Go(string knotName, string knotArgument)
        {
            Knot(knotName);
            knot = knotName;
            index = 0;
            argument = knotArgument;
        }

        // Runs sets and diverts up to the next line, choices or the end of the knot, and offers
        // the choices found there.
        internal void Settle()
        {
            currentChoices = new List<Choice>();
            while (Current() is JObject item && item["choices"] == null)
            {
                if (item["set"] == null && item["divert"] == null)
                {
                    throw new FormatException("Unknown story item in knot " + knot + ": " + item.ToString());
                }
                (knot, index, argument) = Next((knot, index, argument), item);
                if (item["set"] != null)
                {
                    Assign((JObject)item["set"], null);
                }
            }
            if (Current() is JObject choices)
            {
                foreach (JObject choice in (JArray)choices["choices"])
                {
                    currentChoices.Add(new Choice(Substitute((string)choice["text"]), currentChoices.Count,
                        (string)choice["divert"]));
                }
            }
        }

        // Sets and diverts run in the Continue() that passes them: before a line, in the one that
        // shows it; where only choices or the end follow, at once, so those are settled.
        internal void SettleUnlessLineAhead()
        {
            if (canContinue)
            {
                currentChoices = new List<Choice>();
            }
            else
            {
                Settle();
            }
        }

        private void Assign(JObject set, object[] arguments)
        {
            foreach (var variable in set.Properties())
            {
                bool isArgument = arguments != null && variable.Value.Type == JTokenType.String && (string)variable.Value == "$0";
                SetVariable(variable.Name, isArgument ? arguments[0] : ToValue(variable.Value));
            }
        }

        internal static object ToValue(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Boolean: return (bool)token;
                case JTokenType.Integer: return (int)token;
                case JTokenType.Float: return (float)token;
                case JTokenType.String: return (string)token;
                case JTokenType.Object: return new InkList(((JArray)token["list"]).Select(name => (string)name));
                default: return null;
            }
        }

        internal static JToken ToToken(object value)
        {
            if (value is InkList list)
            {
                return new JObject { { "list", new JArray(list.Keys.Select(key => key.itemName)) } };
            }
            return value == null ? JValue.CreateNull() : JToken.FromObject(value);
        }

        // "{NAME}" prints the variable's value; an unknown name stays as written.
        private string Substitute(string text)
        {
            return Regex.Replace(text, @"\{(\w+)\}", m => variables.TryGetValue(m.Groups[1].Value, out object value)
                ? Convert.ToString(value, CultureInfo.InvariantCulture)
                : m.Value);
        }
    }

    public class Choice
    {
        public string text { get; }
        public int index { get; }
        internal readonly string divert;

        internal Choice(string text, int index, string divert)
        {
            this.text = text;
            this.index = index;
            this.divert = divert;
        }
    }

    public class VariablesState
    {
        private readonly Story _story;

        internal VariablesState(Story story)
        {
            _story = story;
        }

        public object this[string variableName]
        {
            get { return _story.variables.TryGetValue(variableName, out object value) ? value : null; }
            set { _story.SetVariable(variableName, value); }
        }
    }

    // A saved game: knot, position, argument, variables, and the line last shown with its tags.
    // The choices come back from the position, which stands on them. Loading fires no observers.
    public class StoryState
    {
        private readonly Story _story;

        internal StoryState(Story story)
        {
            _story = story;
        }

        public string ToJson()
        {
            var variables = new JObject();
            foreach (var variable in _story.variables)
            {
                variables[variable.Key] = Story.ToToken(variable.Value);
            }
            return new JObject
            {
                { "knot", _story.knot },
                { "index", _story.index },
                { "argument", _story.argument },
                { "variables", variables },
                { "text", _story.currentText },
                { "tags", new JArray(_story.currentTags) }
            }.ToString(Newtonsoft.Json.Formatting.None);
        }

        public void LoadJson(string json)
        {
            JObject saved = JObject.Parse(json);
            _story.knot = (string)saved["knot"];
            _story.index = (int)saved["index"];
            _story.argument = (string)saved["argument"];
            foreach (var variable in ((JObject)saved["variables"]).Properties())
            {
                _story.variables[variable.Name] = Story.ToValue(variable.Value);
            }
            _story.currentText = (string)saved["text"];
            _story.currentTags = saved["tags"].Select(tag => (string)tag).ToList();
            _story.SettleUnlessLineAhead();
        }
    }

    public struct InkListItem
    {
        public string itemName { get; }

        public InkListItem(string itemName)
        {
            this.itemName = itemName;
        }
    }

    // An ink list: its items are the keys (each with its itemName), valued 1, 2, ... in order.
    public class InkList : Dictionary<InkListItem, int>
    {
        internal InkList(IEnumerable<string> itemNames)
        {
            foreach (string name in itemNames)
            {
                Add(new InkListItem(name), Count + 1);
            }
        }

        public bool ContainsItemNamed(string itemName)
        {
            return Keys.Any(key => key.itemName == itemName);
        }
    }
}
