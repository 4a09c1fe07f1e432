/*
 * Fixed friend source for the Dummy network. Friends builds a fresh list of six hard-coded entries
 * on every read, so changes made to a returned list never persist. Every entry is tagged Facebook
 * and marked AlreadyPlaying, so for the Dummy network PlayingFriends returns all six and
 * NotPlayingFriends returns none.
 */
using System.Collections.Generic;
using UnityEngine;

public class SocialFriendsProviderDummy : SocialFriendsProviderBase
{
    private const int NUMBER_OF_FRIENDS = 10;

    public override List<SocialFriend> Friends
    {
        get
        {
            // Id and SocialId match for each entry, numbered 1 to 6. Avatars are file URLs under
            // Art/Avatars one level above Application.dataPath, so they resolve only where that
            // folder sits next to the data directory.
            return new List<SocialFriend>
            {
                new SocialFriend
                {
                    Provider = SocialEnums.Network.Facebook,
                    SocialId = "1",
                    Id = "1",
                    Name = "Lionel Messi",
                    AvatarUrl = "file://" + Application.dataPath + "/../Art/Avatars/messi.jpg",
                    AlreadyPlaying = true
                },
                new SocialFriend
                {
                    Provider = SocialEnums.Network.Facebook,
                    SocialId = "2",
                    Id = "2",
                    Name = "Neymar",
                    AvatarUrl = "file://" + Application.dataPath + "/../Art/Avatars/neymar.jpg",
                    AlreadyPlaying = true
                },
                new SocialFriend
                {
                    Provider = SocialEnums.Network.Facebook,
                    SocialId = "3",
                    Id = "3",
                    Name = "Luis Suarez",
                    AvatarUrl = "file://" + Application.dataPath + "/../Art/Avatars/suarez.jpg",
                    AlreadyPlaying = true
                },
                new SocialFriend
                {
                    Provider = SocialEnums.Network.Facebook,
                    SocialId = "4",
                    Id = "4",
                    Name = "Fernando Torres",
                    AvatarUrl = "file://" + Application.dataPath + "/../Art/Avatars/torres.jpg",
                    AlreadyPlaying = true
                },
                new SocialFriend
                {
                    Provider = SocialEnums.Network.Facebook,
                    SocialId = "5",
                    Id = "5",
                    Name = "Zinedine Zidane",
                    AvatarUrl = "file://" + Application.dataPath + "/../Art/Avatars/zidane.jpg",
                    AlreadyPlaying = true
                },
                new SocialFriend
                {
                    Provider = SocialEnums.Network.Facebook,
                    SocialId = "6",
                    Id = "6",
                    Name = "Alexandr Kerzhakov",
                    AvatarUrl = "file://" + Application.dataPath + "/../Art/Avatars/kerzhakov.jpg",
                    AlreadyPlaying = true
                }
            };
        }
        // Assignments are discarded, because the list is rebuilt on every read.
        protected set { }
    }
}
