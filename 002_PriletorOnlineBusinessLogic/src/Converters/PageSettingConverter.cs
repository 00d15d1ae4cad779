/*
 * Converts between field and page-field entities and their models. ToModel builds a page model
 * from a user's page field, handing the column data to ToPsfModel and looking up that user's own
 * display name, while ToEntity writes a field model onto an existing entity. Each method returns
 * null when its input is null.
 */
using System.Linq;
using Priletor.Online.DataAccess.Entities;
using Priletor.Online.Models.PageModels;

namespace Priletor.Online.BusinessLogic.Converters
{
    public static class PageSettingConverter
    {
        /// <summary>
        /// DisplayFieldName is the FriendlyFieldName of the first user field whose UserId equals
        /// this entity's UserId; a null PageField, Field or UserFields, or no matching user, leaves
        /// it null.
        /// </summary>
        public static UserPageModel ToModel(this UserPageField entity)
        {
            if (entity == null)
            {
                return null;
            }

            // A field that is present is built by ToPsfModel, so its column data is carried over.
            return new UserPageModel {
                Field = entity.PageField?.Field == null
                    ? null
                    : entity.PageField.Field.ToPsfModel(),
                DisplayFieldName = entity.PageField
                    ?.Field
                    ?.UserFields?.FirstOrDefault(x => x.UserId == entity.UserId)
                    ?.FriendlyFieldName,
                OrderNumber = entity.OrderNumber
            };
        }

        public static FieldModel ToPsfModel(this Field entity, string pageName = null)
        {
            if (entity == null)
            {
                return null;
            }

            // A null ColumnId becomes 0 and a null IsNullable becomes false; Title is always empty
            // and PageName is whatever the caller passed, null by default.
            return new FieldModel {
                ColumnId = entity.ColumnId.GetValueOrDefault(),
                ColumnName = entity.ColumnName,
                DataType = entity.DataType,
                DataLength = entity.DataLength,
                IsNullable = entity.IsNullable.GetValueOrDefault(),
                DisplayMode = entity.DisplayMode,
                FieldName = entity.FieldName,
                Id = entity.Id,
                IsUserField = entity.IsUserField,
                PageName = pageName,
                TableName = entity.TableName,
                Title = string.Empty,
                FriendlyFieldName = entity.FriendlyFieldName
            };
        }

        public static Field ToEntity(this FieldModel model, Field entity)
        {
            if (model == null || entity == null)
            {
                return null;
            }

            // The entity passed in is changed and returned as the same instance; its DisplayMode,
            // Id and IsUserField keep their current values.
            entity.TableName = model.TableName;
            entity.ColumnId = model.ColumnId;
            entity.ColumnName = model.ColumnName;
            entity.DataType = model.DataType;
            entity.DataLength = model.DataLength;
            entity.IsNullable = model.IsNullable;
            entity.FieldName = model.FieldName;
            entity.FriendlyFieldName = model.FriendlyFieldName;

            return entity;
        }
    }
}
