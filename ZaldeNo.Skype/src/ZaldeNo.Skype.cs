/*
 * Enums classifying chat message kinds and gender values.
 */
namespace ZaldeNo.Skype {
    /// <summary>
    /// Numbers are explicit, so member order doesn't decide them.
    /// </summary>
    public enum SkypeChatMessageType { Unknown = 0, SawMembers = 3, Said = 2, CreatedChatWith = 1 }
    public enum SkypeGender { Male, Female, Unknown, Undefined }

}
