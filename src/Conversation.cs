/*
 * Stores one dialogue as a graph of entries keyed by integer id. Entry 0 is the root, and its
 * `nextEntries` are the possible opening lines. Each entry keeps a duplicate-free list of child
 * ids. Links can be queued through `linkToRemove` and are cut only when `MakeInitialRemovals`
 * runs. `SortedEntries` returns an entry's children ordered by ascending `priority`.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Echoes
{
	[System.Serializable]
	public class Conversation
	{
		/// <summary>
		/// Only appears in the warning text of `MakeInitialRemovals`, to say which conversation
		/// failed.
		/// </summary>
		public int index = 0;
		public struct Link
		{
			public int from;
			public int to;
			
			public Link(int f, int t)
			{
				from = f;
				to = t;
			}
		}
		public struct Condition
		{
			public string key;
			public int value;
			
			public Condition(string k, int v)
			{
				key = k;
				value = v;
			}
		}
		
		public struct CameraMove
		{
			public Vector2 move;
			/// <summary>
			/// Stays null when the one-argument constructor is used.
			/// </summary>
			public float? time;
			
			public CameraMove(Vector2 v)
			{
				move = v;
				time = null;
			}
			public CameraMove(Vector2 v, float t)
			{
				move = v;
				time = t;
			}
		}
		
		List<ConversationEntry> m_Entries = new List<ConversationEntry>();
		List<Link> m_InitialRemovals = new List<Link>();
		
		/// <summary>
		/// Write-only adder: each assignment appends one more link to the queue, and nothing is
		/// removed until `MakeInitialRemovals` is called.
		/// </summary>
		public Link linkToRemove
		{
			set
			{
				m_InitialRemovals.Add(value);
			}
		}
		/// <summary>
		/// Write-only adder with no id check; if ids repeat, `GetEntry` only ever finds the first
		/// one added.
		/// </summary>
		public ConversationEntry newEntry
		{
			set
			{
				m_Entries.Add(value);
			}
		}
		
		/// <summary>
		/// Picks among the root's children by position. For example, if the root's `nextEntries`
		/// are [3, 5], index 1 gives entry 5. Index 2 logs an error and falls back to entry 3.
		/// </summary>
		public ConversationEntry GetFirstEntry(int index)
		{
			ConversationEntry root = GetEntry(0);
			if(root.nextEntries.Count <= index || index < 0)
			{
				Debug.LogError("Index "+index+" was requested, but conversation only has "+root.nextEntries.Count+" root entries. Returning default node.");
				return GetEntry(root.nextEntries[0]);
			}
			else
			{
				return GetEntry(root.nextEntries[index]);
			}
		}

		/// <summary>
		/// Linear scan that returns the first entry with a matching id, or null if there is none.
		/// </summary>
		public ConversationEntry GetEntry(int id)
		{
			for(int i = 0; i < m_Entries.Count; i++)
			{
				if(m_Entries[i].id == id)
				{
					return m_Entries[i];
				}
			}
			return null;
		}
		
		/// <summary>
		/// For each queued link, drops `to` from the child list of entry `from` through its
		/// `deadLink` setter. A missing `from` entry logs a warning and the loop continues.
		/// </summary>
		public void MakeInitialRemovals()
		{
			for(int i = 0; i < m_InitialRemovals.Count; i++)
			{
				ConversationEntry entry = GetEntry(m_InitialRemovals[i].from);
				if(entry == null)
				{
					Debug.LogWarning("Conversation #"+index+" trying to remove entry #"+m_InitialRemovals[i].from+", but that entry does not exist");
				}
				else
				{
					entry.deadLink = m_InitialRemovals[i].to;
				}
			}
		}

		public List<ConversationEntry> SortedEntries(ConversationEntry current)
		{
			//Sorts the entries based solely on importance, not context.
			List<ConversationEntry> entries = new List<ConversationEntry>();
			for(int i = 0; i < current.nextEntries.Count; i++)
			{
				entries.Add(GetEntry(current.nextEntries[i]));
			}
			// Uses `ConversationEntry.CompareTo`, so lower priority values come first. Priorities
			// 10, 3 and 7 come out as 3, 7, 10. `List.Sort` is unstable, so equal priorities have
			// no fixed order.
			entries.Sort();
			return entries;
		}
	}
	
	[System.Serializable]
	public class ConversationEntry : System.IComparable<ConversationEntry>
	{
		public int conversation;
		public int id;
		public int speaker;
		public int mood;
		/// <summary>
		/// Default priority 10, so entries that are not given a value sort after any entry given a
		/// lower number.
		/// </summary>
		public int priority = 10;
		public bool italics = false;
		public bool narrativeAdvancer = false;
		public float holdTime = 2;
		public string entry;
		public string speakerName = null;
		public string menuText = null;

		public Conversation.CameraMove? cameraMove = null;
		
		/// <summary>
		/// Child entry ids. `nextEntries` returns this live list, not a copy.
		/// </summary>
		List<int> m_Links = new List<int>();
		public List<Conversation.Link> removals = new List<Conversation.Link>();
		public List<Conversation.Link> additions = new List<Conversation.Link>();
		public List<Conversation.Condition> conditions = new List<Conversation.Condition>(); 
		
		public List<int> nextEntries
		{
			get
			{
				return m_Links;
			}
		}
		/// <summary>
		/// Adds a child id only if it is absent, which keeps the list duplicate-free. `deadLink`
		/// does the reverse and ignores ids that are not present.
		/// </summary>
		public int link
		{
			set
			{
				if(!m_Links.Contains(value))
				{
					m_Links.Add(value);
				}
			}
		}
		public int deadLink
		{
			set
			{
				if(m_Links.Contains(value))
				{
					m_Links.Remove(value);
				}
			}
		}
		
		/// <summary>
		/// A null argument returns -1, so this entry sorts ahead of it. Otherwise returns the
		/// priority difference, for example 3 - 10 = -7.
		/// </summary>
		public int CompareTo(ConversationEntry entry)
		{
			if(entry == null)
			{
				return -1;
			}
			return this.priority - entry.priority;
		}
	}
}
