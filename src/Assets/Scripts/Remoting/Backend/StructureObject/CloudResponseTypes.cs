/*
 * Closed response types, one per payload shape, each giving the generic envelope a concrete
 * non-generic class to deserialize into.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Languages and holdings come back as lists; the others as single objects.
/// </summary>
public class LanguagesResponse : CloudApiResponse<List<CloudEntity.Language>> {}

public class RootCatalogResponse : CloudApiResponse<CloudEntity.Catalog> {}

public class HoldingsResponse : CloudApiResponse<List<CloudEntity.Holding>> { }

public class CategoryResponse : CloudApiResponse<CloudEntity.Category> { }

public class HoldingResponse : CloudApiResponse<CloudEntity.Holding> { }

public class ProductResponse : CloudApiResponse<CloudEntity.Product> { }

public class ContentResponse : CloudApiResponse<CloudEntity.ContentData> { }
