using System;
using System.Collections.Generic;

namespace DALVERIO
{
    /// <summary>Member types of access control entries and user lists (1 user, 2 group, 3 user list).</summary>
    public enum EntityType
    {
        User = PWWrapper.MEMBER_USER,
        Group = PWWrapper.MEMBER_GROUP,
        UserList = PWWrapper.MEMBER_USERLIST
    }

    /// <summary>The member type of an access control entry that is a user list.</summary>
    public enum AccessType
    {
        AccessUserList = EntityType.UserList
    }

    /// <summary>The properties of access control data buffers that the user-list swap reads.</summary>
    public enum AccessProperty
    {
        AccEntryType = PWWrapper.AccessObjectProperty.MemberType,
        AccEntryId = PWWrapper.AccessObjectProperty.MemberId,
        AccAccessMask = PWWrapper.AccessObjectProperty.AccessMask
    }

    /// <summary>Users, groups and user lists of the datasource by name, and the users a user list holds.</summary>
    public static class Security
    {
        /// <summary>
        /// Loads every user, group and user list by name, the user names of each group and the
        /// member names of each user list.
        /// </summary>
        public static void GetUsersGroupsAndUserLists(ref SortedList<string, PWWrapper.ProjectWiseUser> users, ref SortedList<string, PWWrapper.ProjectWiseGroup> groups,
            ref SortedList<string, List<string>> usersInGroups, ref SortedList<string, PWWrapper.ProjectWiseUserList> userLists, ref SortedList<string, List<string>> membersOfUserLists)
        {
            users = PWWrapper.GetUsersByName();
            groups = PWWrapper.GetGroupsByName();
            userLists = PWWrapper.GetUserListsByName();
            usersInGroups = new SortedList<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            membersOfUserLists = new SortedList<string, List<string>>(StringComparer.OrdinalIgnoreCase);
            foreach (PWWrapper.ProjectWiseGroup group in groups.Values)
            {
                List<string> names = new List<string>();
                for (int i = 0, count = PWWrapper.aaApi_SelectGroupMembers(group.ID, -1); i < count; i++)
                    names.Add(PWWrapper.aaApi_GetUserStringProperty(PWWrapper.UserProperty.Name, i));
                usersInGroups[group.Name] = names;
            }
            SortedList<int, PWWrapper.ProjectWiseUser> usersById = PWWrapper.GetUsersById();
            foreach (PWWrapper.ProjectWiseUserList list in userLists.Values)
            {
                List<string> names = new List<string>();
                IntPtr members = PWWrapper.aaApi_SelectUserListMemberDataBufferByProp(list.ID, -1, -1);
                for (int i = 0, count = members == IntPtr.Zero ? 0 : PWWrapper.aaApi_DmsDataBufferGetCount(members); i < count; i++)
                {
                    int id = PWWrapper.aaApi_DmsDataBufferGetNumericProperty(members, 3, i);
                    switch ((EntityType)PWWrapper.aaApi_DmsDataBufferGetNumericProperty(members, 2, i))
                    {
                        case EntityType.User:
                            if (usersById.ContainsKey(id))
                                names.Add(usersById[id].Name);
                            break;
                        case EntityType.Group:
                            foreach (PWWrapper.ProjectWiseGroup group in groups.Values)
                                if (group.ID == id)
                                    names.Add(group.Name);
                            break;
                        case EntityType.UserList:
                            foreach (PWWrapper.ProjectWiseUserList member in userLists.Values)
                                if (member.ID == id)
                                    names.Add(member.Name);
                            break;
                    }
                }
                if (members != IntPtr.Zero)
                    PWWrapper.aaApi_DmsDataBufferFree(members);
                membersOfUserLists[list.Name] = names;
            }
        }

        /// <summary>
        /// The users a user list holds, by name: its users, the users of its groups and, in
        /// turn, those of the user lists it holds (each list once). A member name is taken as a
        /// user, else a group, else a user list.
        /// </summary>
        public static SortedList<string, PWWrapper.ProjectWiseUser> RecurseMemberList(string userList, SortedList<string, PWWrapper.ProjectWiseUser> users,
            SortedList<string, PWWrapper.ProjectWiseGroup> groups, SortedList<string, List<string>> usersInGroups, SortedList<string, List<string>> membersOfUserLists)
        {
            SortedList<string, PWWrapper.ProjectWiseUser> found = new SortedList<string, PWWrapper.ProjectWiseUser>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            Stack<string> lists = new Stack<string>();
            lists.Push(userList);
            while (lists.Count > 0)
            {
                string list = lists.Pop();
                if (!seen.Add(list) || !membersOfUserLists.ContainsKey(list))
                    continue;
                foreach (string member in membersOfUserLists[list])
                {
                    if (users.ContainsKey(member))
                        found[member] = users[member];
                    else if (groups.ContainsKey(member) && usersInGroups.ContainsKey(member))
                    {
                        foreach (string user in usersInGroups[member])
                            if (users.ContainsKey(user))
                                found[user] = users[user];
                    }
                    else
                        lists.Push(member);
                }
            }
            return found;
        }
    }
}
