/*
 * Holds happiness event groups, each with named events that carry point values and comment lines,
 * loaded from CSV text. ParseGroups must run before ParseEvents, since it sets each group's fields
 * and replaces its events list, which ParseEvents then appends to. Init then links each group to
 * the group named in extends and gathers every event's comments into one per-group list. GetEvent
 * searches a group and then walks up its parent chain, so a child group can add to or shadow its
 * parents' events.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HappinessEvent : ScriptableObject
{
    [Serializable]
    public class Group
    {
        public string name;
        public int expected;
        public string title;
        public string extends;

        public List<Event> events;
        [HideInInspector]
        public List<string> comments;

        internal Group parentGroup;

        public Event GetEvent( string eventName )
        {
            Group group;
            return GetEvent( eventName, out group );
        }

        /// <summary>
        /// Also reports, through the out parameter, the group in the chain that holds the event;
        /// when no group in the chain has it, both the event and the group are null.
        /// </summary>
        public Event GetEvent( string eventName, out Group group )
        {
            foreach ( var eve in events )
            {
                if ( eve.name == eventName ) {
                    group = this;
                    return eve;
                }
            }

            if ( parentGroup != null ) {
                return parentGroup.GetEvent( eventName, out group );
            }

            group = null;
            return null;
        }

        public int GetValue( string eventName )
        {
            return GetEvent( eventName ).value;
        }
    }

    [Serializable]
    public class Event
    {
        public string name;
        public int value;

        public string overrideTitle;

        public List<string> comments;
        [HideInInspector]
        public int [] commentIndices;
    }

    public class Info
    {
        public string group;
        public string face;
        public MonsterData monster;
        public IEnumerable<string> events;

        public HappinessOnComplete onComplete;
    }

    public TextAsset groupCsv;
    public TextAsset eventCsv;
    public List<Group> groups;

    public Group GetGroup( string groupName, out int index )
    {
        for ( var i = 0; i < groups.Count; i++ )
        {
            if ( groups [i].name == groupName )
            {
                index = i;
                return groups [i];
            }
        }

        index = -1;
        return null;
    }

    public void Init()
    {
        //* set up features that we can't plug into the inspector and pre-define *//
        
        int discard; //* trash variable, gets set to the index at which this group is contained, if found *//
        
        foreach ( var group in groups )
        {
            if ( !string.IsNullOrEmpty( group.extends ) )
            {
                // An extends name that matches no group leaves parentGroup null, so lookups stop
                // at this group.
                group.parentGroup = GetGroup( group.extends, out discard );
            }

            // The list is rebuilt on every call, so each event's commentIndices point into it: an
            // event with two comments gets 0 and 1, and the next event's single comment gets 2.
            group.comments = new List<string>();
            foreach ( var eve in group.events )
            {
                eve.commentIndices = new int [eve.comments.Count];
                for ( var i = 0; i < eve.comments.Count; i++ )
                {
                    eve.commentIndices [i] = group.comments.Count;
                    group.comments.Add( eve.comments [i] );
                }
            }
        }
    }

    public void ParseGroups( string serverData )
    {
        var table = CSVParser.Parse( serverData );
        //* starts at 1 to bypass headers *//
        for ( var i = 1; i < table.Count; i++ )
        {
            var row = table [i];
            var gname = row [0];

            // Rows only update groups already in the list, found by the name in column 0; rows
            // never create groups.
            var group = groups.Find( (g) => { return g.name == gname; } );

            group.expected = int.Parse( row [1] );
            group.title = row [2];
            // The fourth column, naming the parent group, is optional.
            if ( row.Count > 3 ) {
                group.extends = row [3];
            }
            group.events = new List<Event>();
        }
    }

    public void ParseEvents( string serverData )
    {
        var table = CSVParser.Parse( serverData );

        //* starts at 1 to bypass headers *//
        for ( var i = 1; i < table.Count; i++ )
        {
            var cols = table [i];
            var group = cols [1];

            // Column 1 names the group the event belongs to; columns 0, 2 and 3 give its name,
            // value and override title.
            var parent = groups.Find( (g) => { return g.name == group; } );

            var evt = new Event();
            evt.name = cols [0];
            evt.value = int.Parse( cols [2] );
            evt.overrideTitle = cols [3];
            // Column 4 holds semicolon-separated comments, so "a;b" yields two.
            evt.comments = new List<string>( cols [4].Split( ';' ) );

            parent.events.Add( evt );
        }
    }
}
