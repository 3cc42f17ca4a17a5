/*
 * Configures Entity Framework to map UserGroupRole onto M_USERGROUP_ROLES, naming Id's column ID
 * explicitly; no property is marked required.
 */
using System.Data.Entity.ModelConfiguration;
using Braremex.Domain.Accounting;


namespace Braremex.Data.Standard.Mappings
{
    public class UserGroupRoleMapping : EntityTypeConfiguration<UserGroupRole>
    {

        public UserGroupRoleMapping()
        {
            HasKey(x => x.Id);
            Property(x => x.Id).HasColumnName("ID");
            Property(x => x.UserGroup).HasColumnName("USERGROUP");
            Property(x => x.Name).HasColumnName("ROLE_NAME");
            ToTable("M_USERGROUP_ROLES");
        }
    }
}
