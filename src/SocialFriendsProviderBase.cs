/*
 * Empty friend source: Friends returns null and ignores assignments, and Dispose does nothing.
 */
using System;
using System.Collections.Generic;

public class SocialFriendsProviderBase : IDisposable
{
    public virtual List<SocialFriend> Friends
    {
        get { return null; }
        protected set { }
    }

    public virtual void Dispose()
    {
    }
}
