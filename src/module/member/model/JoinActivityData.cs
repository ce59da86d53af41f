/*
 * Holds an activity id and its finish time, both as plain strings.
 */
namespace weltator.module.member.model
{
    public class JoinActivityData
    {
        public string activity_id { get; set; }

        public string finish_time { get; set; }
    }
}
