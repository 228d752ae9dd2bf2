/*
 * Turns the text of an XML dialogue database into Conversation objects for one scene. A
 * Conversation element is kept only if its first field mentioning Chapter holds an integer equal
 * to sceneIndex and its ID attribute parses. Every DialogEntry inside it then becomes a
 * ConversationEntry carrying text, menu text, speaker, mood, link destination and the commands
 * from its UserScript. Fields are found by a substring test on each Field element's whole text,
 * which joins the text of all its children, so a field can match on either its title or its value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Echoes
{
    public static class ScriptParser
    {
        #region Constants
        private const string _Conversation  = "Conversation";
        private const string _Field         = "Field";
        private const string _Value         = "Value";
        private const string _Chapter       = "Chapter";
        private const string _ID            = "ID";
        private const string _DialogEntry   = "DialogEntry";
        #endregion

        public static List<Conversation> ParseScript(TextAsset script, int sceneIndex, StoryActors actors)
        {
            List<Conversation> conversations = new List<Conversation>();

            // Descendants finds Conversation elements at any depth, not only as direct children of
            // the root.
            IEnumerable<XElement> conversationItems = from convo in XDocument.Parse(script.text).Descendants(_Conversation) select convo;

            foreach(XElement conversation in conversationItems)
            {
                List<XElement> fields = (from c in conversation.Descendants(_Field) where c.Value.Contains(_Chapter) select c).ToList();
                if (fields.Count == 0)
                {
                    Debug.LogWarning("Found a conversation without a 'chapter' attribute. Ignoring");
                    continue;
                }

                int convoSceneCheck = -1;
                // Reads the first Value element under the matched fields. A non-integer chapter
                // skips the conversation silently, unlike a missing chapter, which logs a warning.
                // Example: a chapter value of 3 keeps the conversation only when sceneIndex is 3.
                if (!int.TryParse(fields.Descendants(_Value).ToList().Select(el => el).First().Value, out convoSceneCheck))
                    continue;

                if (sceneIndex != convoSceneCheck)
                    continue;

                Conversation newConvo = new Conversation();
                // The conversation's ID becomes its index, and each entry below copies it.
                if (!int.TryParse(conversation.Attribute(_ID).Value, out newConvo.index))
                    continue;

                IEnumerable<XElement> nodes = from dialogNode in conversation.Descendants(_DialogEntry) select dialogNode;
                foreach(XElement node in nodes)
                {
                    ConversationEntry newEntry = new ConversationEntry();
                    newEntry.conversation = newConvo.index;

                    if (!int.TryParse(node.Attribute(_ID).Value, out newEntry.id))
                    {
                        Debug.LogError("Found a node with no ID number. That's not supposed to be possible!");
                        continue;
                    }

                    // A node without dialogue text keeps a null entry instead of being skipped.
                    List<XElement> dialogFields = (from el in node.Descendants(_Field) where el.Value.Contains("Dialogue Text") select el).ToList();
                    if (dialogFields.Count == 0)
                        newEntry.entry = null;
                    else
                        newEntry.entry = dialogFields.First().Descendants(_Value).ToList().Select(el => el).First().Value;

                    List<XElement> menuFields = (from el in node.Descendants(_Field) where el.Value.Contains("Menu Text") select el).ToList();
                    if (menuFields.Count == 0)
                        newEntry.menuText = null;
                    else
                        newEntry.menuText = menuFields.First().Descendants(_Value).ToList().Select(el => el).First().Value;

                    List<XElement> actorFields = (from el in node.Descendants(_Field) where el.Value.Contains("Actor") select el).ToList();
                    // Speaker is the one required field: with no Actor field, or a value that is
                    // not an integer, the node is logged and dropped.
                    if (actorFields.Count == 0 ||
                        !int.TryParse(actorFields.First().Descendants(_Value).ToList().Select(el => el).First().Value, out newEntry.speaker))
                    {
                        Debug.LogError("Couldn't find the speaker for node#" + newEntry.id + " in conversation. Ignoring the node.");
                        continue;
                    }

                    // The display name is looked up once here from the numeric actor id.
                    newEntry.speakerName = actors.Name(newEntry.speaker);

                    List<XElement> italicsFields = (from el in node.Descendants(_Field) where el.Value.Contains("Parenthetical") select el).ToList();
                    // The presence of a Parenthetical field alone sets italics; its value is never
                    // read.
                    if (italicsFields.Count > 0)
                        newEntry.italics = true;

                    List<XElement> moodFields = (from el in node.Descendants(_Field) where el.Value.Contains("Mood") select el).ToList();
                    // A missing or non-numeric mood falls back to 0.
                    if (moodFields.Count == 0 ||
                        !int.TryParse(moodFields.First().Descendants(_Value).ToList().Select(el => el).First().Value, out newEntry.mood))
                    {
                        newEntry.mood = 0;
                    }

                    List<XElement> linkSettings = (from el in node.Descendants("Link") select el).ToList();
                    // Each Link element overwrites the destination, so the last parseable one
                    // wins: links to 4 and then 7 leave link at 7.
                    for (int iii = 0; iii < linkSettings.Count; ++iii)
                    {
                        int destination = 0;
                        if (int.TryParse(linkSettings[iii].Attribute("DestinationDialogID").Value, out destination))
                            newEntry.link = destination;
                    }

                    List<XElement> scripts = (from el in node.Descendants("UserScript") select el).ToList();
                    // Only the first UserScript element is read. Each of its lines is one command,
                    // split on spaces into the command name and its arguments.
                    string[] uScript = new string[0];
                    if (scripts.Count != 0)
                        uScript = scripts[0].Value.Split('\n');

                    for (int ii = 0; ii < uScript.Length; ++ii)
                    {
                        string[] scriptLine = uScript[ii].Split(' ');
                        // An Unlock or Lock line without its argument adds no link.
                        if (scriptLine[0] == "Unlock")
                        {
                            int fromUnlock = -1;
                            int toUnlock = -1;
                            // Expects "Unlock from,to"; for example, "Unlock 3,5" gives a link
                            // from 3 to 5, which is added to the entry's additions and also
                            // assigned to the conversation's linkToRemove.
                            string[] args = (scriptLine.Length > 1 ? scriptLine[1] : string.Empty).Split(',');
                            if (args.Length >= 2 &&
                                int.TryParse(args[0], out fromUnlock) &&
                                int.TryParse(args[1], out toUnlock))
                            {
                                Conversation.Link unlock = new Conversation.Link();
                                unlock.from = fromUnlock;
                                unlock.to = toUnlock;
                                newEntry.additions.Add(unlock);

                                newConvo.linkToRemove = unlock;
                            }
                        }
                        else if (scriptLine[0] == "Lock")
                        {
                            int fromLock = -1;
                            int toLock = -1;
                            // Uses the same "from,to" format as Unlock, but the link goes into the
                            // entry's removals.
                            string[] args = (scriptLine.Length > 1 ? scriptLine[1] : string.Empty).Split(',');
                            if (args.Length >= 2 &&
                                int.TryParse(args[0], out fromLock) &&
                                int.TryParse(args[1], out toLock))
                            {
                                Conversation.Link lockLink = new Conversation.Link();
                                lockLink.from = fromLock;
                                lockLink.to = toLock;
                                newEntry.removals.Add(lockLink);
                            }
                        }
                        else if (scriptLine[0] == "Priority")
                        {
                            if (scriptLine.Length < 2)
                            {
                                Debug.LogError("Condition found without too few arguments.");
                                continue;
                            }

                            // For example, "Priority 5" sets the entry's priority to 5.
                            int priority = 10;
                            int.TryParse(scriptLine[1], out priority);
                            newEntry.priority = priority;
                        }
                        else if (scriptLine[0] == "Narrative")
                        {
                            // Narrative sets priority 1, but lines apply in order, so a Priority
                            // line later in the same script overrides it.
                            newEntry.narrativeAdvancer = true;
                            newEntry.priority = 1;
                        }
                        else if (scriptLine[0] == "Camera")
                        {
                            if (scriptLine.Length < 2)
                            {
                                Debug.LogError("Condition found without too few arguments.");
                                continue;
                            }

                            float xPos = -1f;
                            float yPos = -1f;
                            // Expects "Camera x,y" with an optional speed and exactly two
                            // coordinates. For example, "Camera 2.5,-1 3" moves to (2.5, -1) at
                            // speed 3. Without a parseable speed, the constructor without a speed
                            // is used.
                            string[] args = scriptLine[1].Split(',');
                            if (args.Length == 2 &&
                                float.TryParse(args[0], out xPos) &&
                                float.TryParse(args[1], out yPos))
                            {
                                float cameraSpeed = -1f;
                                if (scriptLine.Length >= 3 && float.TryParse(scriptLine[2], out cameraSpeed))
                                    newEntry.cameraMove = new Conversation.CameraMove(new Vector2(xPos, yPos), cameraSpeed);
                                else
                                    newEntry.cameraMove = new Conversation.CameraMove(new Vector2(xPos, yPos));
                            }
                        }
                        else if (scriptLine[0] == "Condition")
                        {
                            if (scriptLine.Length < 3)
                            {
                                Debug.LogError("Condition found without too few arguments.");
                                continue;
                            }

                            int val;
                            // Expects "Condition key value", such as "Condition door 1". The key
                            // is kept as text, and a non-integer value drops the condition.
                            if (int.TryParse(scriptLine[2], out val))
                            {
                                Conversation.Condition cond = new Conversation.Condition();
                                cond.key = scriptLine[1];
                                cond.value = val;
                                newEntry.conditions.Add(cond);
                            }
                        }
                        else if (scriptLine[0] == "HoldTime")
                        {
                            if (scriptLine.Length < 2)
                            {
                                Debug.LogError("Condition found without too few arguments.");
                                continue;
                            }

                            float holdTime;
                            // A non-numeric hold time leaves the entry's hold time unchanged.
                            if (float.TryParse(scriptLine[1], out holdTime))
                                newEntry.holdTime = holdTime;
                        }
                    }

                    // Reached only by nodes that passed the ID and speaker checks.
                    newConvo.newEntry = newEntry;
                }

                // Runs once per conversation, after all its entries have been handed over and
                // before the conversation joins the result.
                newConvo.MakeInitialRemovals();
                conversations.Add(newConvo);
            }
            return conversations;
        }
    }
}
