/*
 * Checks entity-to-model converters. One case is a permission value with and without its role
 * permission. The other cases are units and locations whose references form cycles, which the
 * converters follow only to a limited depth.
 */
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.DataAccess.Enums;
using Priletor.Online.DataAccess.SqlConverters;
using Priletor.Online.DataAccess.SqlConverters.Inventory;
using Priletor.Online.DataAccess.SqlConverters.Location;
using Xunit;

namespace Enterprise.Tests.DataAccess
{
	public class ConverterTests
	{
		[Fact]
		public void PermissionValueWithoutRolePermissionFallsBackToNoAccess()
		{
			var item = new UserInterfaceItem { Id = 7, Name = "LIMSPlusSample", DisplayName = "Samples", UserInterfaceItemTypeId = (int)UserInterfaceItemType.Page };

			// No Permission is set, so the role id and access type fall back to 0 and the role
			// name to null. The missing switch type gives Undefined, and the tooltip is copied.
			var model = new PermissionValue { UserInterfaceItem = item, Tooltip = "Sample ownership rules are active." }.ToModel();

			Assert.Equal(7, model.UIItemId);
			Assert.Equal(UserInterfaceItemType.Page, model.UIItemType);
			Assert.Equal(UserInterfaceItemSwitchType.Undefined, model.UIItemSwitchType);
			Assert.Equal(0, model.RoleId);
			Assert.Null(model.RoleName);
			Assert.Equal(0, model.AccessTypeId);
			Assert.Equal("Sample ownership rules are active.", model.Tooltip);

			// Setting the switch type on the shared item and adding a Permission fills the role
			// id, role name and access type from it.
			item.SwitchTypeId = (int)UserInterfaceItemSwitchType.Entity;
			var granted = new PermissionValue { UserInterfaceItem = item, Permission = new Permission { RoleId = 3, AccessTypeId = 2, Role = new Role { Name = "Lab" } } }.ToModel();

			Assert.Equal(UserInterfaceItemSwitchType.Entity, granted.UIItemSwitchType);
			Assert.Equal(3, granted.RoleId);
			Assert.Equal("Lab", granted.RoleName);
			Assert.Equal(2, granted.AccessTypeId);
		}

		[Fact]
		public void UnitBaseUnitsAreFollowedOnlyToTheGivenDepth()
		{
			var litre = new Unit { Id = 1, Name = "l", ConversionFactor = 1 };
			var millilitre = new Unit { Id = 2, Name = "ml", BaseUnitId = 1, BaseUnit = litre, ConversionFactor = 0.001f };
			// litre and millilitre now point at each other, so following BaseUnit without a limit
			// would never end.
			litre.BaseUnit = millilitre;

			// The default depth converts the base unit once and stops, leaving
			// model.BaseUnit.BaseUnit null. Depth 0 converts no base unit at all.
			var model = millilitre.ToModel();

			Assert.Equal(1, model.BaseUnitId);
			Assert.Equal(0.001f, model.ConversionFactor);
			Assert.Equal("l", model.BaseUnit.Name);
			Assert.Null(model.BaseUnit.BaseUnit);
			Assert.Null(millilitre.ToModel(0).BaseUnit);
		}

		[Fact]
		public void LocationParentIsFollowedOnlyToTheGivenDepth()
		{
			var site = new Location { Id = 1, Name = "Site" };
			var room = new Location { Id = 2, Name = "Room", ParentId = 1, Parent = site };
			var shelf = new Location { Id = 3, Name = "Shelf", ParentId = 2, Parent = room };
			// Parent and child links go both ways, forming cycles.
			site.Locations.Add(room);
			room.Locations.Add(shelf);

			// Converting the shelf fills its parent room but neither the room's parent nor its
			// children, so the cycle through Locations is cut.
			var model = shelf.ToModel();

			Assert.Equal("Room", model.ParentLocation.Name);
			Assert.Null(model.ParentLocation.ParentLocation);
			Assert.Null(model.ParentLocation.ChildLocations);
		}
	}
}
