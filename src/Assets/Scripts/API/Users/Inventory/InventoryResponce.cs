/*
 * Binds the cloud API response wrapper to a list of InventoryItem.
 */
using System.Collections.Generic;

public class InventoryResponce : LanrolinCloudApiResponse<List<InventoryItem>>
{

}
