/*
 * Holds one source group list and the ids of its groups; both filled constructors set Id from the
 * list id.
 */
namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public class SourceGroupList
    {
        public  int GroupListId { get; }

        public  bool DeleteWhenNotUsed { get; }

        public  int? Color { get; }

        public  int[] GroupIds { get; }

        public SourceGroupList(int groupListId, bool deleteWhenNotUsed, int? color, int[] groupIds)
        {
            GroupListId = groupListId;
            DeleteWhenNotUsed = deleteWhenNotUsed;
            Color = color;
            GroupIds = groupIds;
            Id = groupListId;
        }

        public SourceGroupList()
        {
        }

        /// <summary>
        /// Chains to the four-argument constructor with DeleteWhenNotUsed false and no Color, then
        /// sets Name. GroupIds keeps the same array reference that was passed in.
        /// </summary>
        public SourceGroupList(int id, string text, int groupTypeId, int itemCount, int[] groupIds)
            : this(id, false, null, groupIds)
        {
            Name = text;
        }

        public int Id { get; set; }

        public string Name { get; set; }

        public string JsonProperties { get; set; }
    }
}
