/*
 * Value type carrying one platform message: an id, three integer and three string parameters;
 * ToString renders all seven fields for log lines.
 */
namespace Game.Scripts.Main.Platform
{
    public struct PlatformMsg
    {
        public int    MsgId;
        public int    ParamInt1;
        public int    ParamInt2;
        public int    ParamInt3;
        public string ParamString1;
        public string ParamString2;
        public string ParamString3;

        public override string ToString()
        {
            // String fields are wrapped in quotes, and a null string shows as two empty quotes.
            return $"PlatformMsg {{ " +
                   $"MsgId = {MsgId}, " +
                   $"ParamInt1 = {ParamInt1}, " +
                   $"ParamInt2 = {ParamInt2}, " +
                   $"ParamInt3 = {ParamInt3}, " +
                   $"ParamString1 = \"{ParamString1}\", " +
                   $"ParamString2 = \"{ParamString2}\", " +
                   $"ParamString3 = \"{ParamString3}\" }}";
        }
    }
}
