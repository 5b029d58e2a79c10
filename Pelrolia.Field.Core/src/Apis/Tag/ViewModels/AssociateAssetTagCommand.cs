/*
 * Pairs a tag id with an asset id for association.
 */
using System;

namespace Pelrolia.Field.Core.Apis.Tag.ViewModels;

public class AssociateAssetTagCommand
{
    public Guid TagId { get; set; }
    public Guid AssetId { get; set; }
}
