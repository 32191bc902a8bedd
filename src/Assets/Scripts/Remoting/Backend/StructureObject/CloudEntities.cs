/*
 * Plain data classes that mirror the catalog API payload: languages, a catalog of nested
 * categories, holdings, products and content entries. They have public, mostly snake_case fields
 * and no logic apart from ContentData.MediaType. Categories link downwards both through embedded
 * lists and through id lists, and upwards through parent_category_id. Products refer to their
 * content only by ids.
 */
using System.Collections.Generic;
using UnityEngine;

public class CloudEntity
{
    public enum ContentType
    {
        /// <summary>
        /// NONE stands for any format string that MediaType does not recognise.
        /// </summary>
        NONE,
        Image,
        Video,
        Logo,
        Model
    }

    public class Language
    {
        public int id;
        public string label;
    }

    public class Catalog
    {
        public int version;
        public int creation_date;
        public List<Category> catalog;
    }

    public class Category
    {
        public int      id;
        public string   tag;
        public string   name;
        public List<Category>           categories;
        public List<Product>            products;
        public int                      parent_category_id;
        public List<int>                child_categories;
        public List<int>                child_armaments;
 
        public List<ContentData>        icon_content;
    }

    public class Holding
    {
        public int      id;
        public string   name;
        public string   tag;
        public string   description;
        public List<ContentData>        content;
        public List<Product>            products;
        public List<ContentData>        logo_content;
    }

    public class Product
    {
        public int      id;
        public string   name;
        public string   tag;
        public string   header;
        public string   short_description;
        public string   full_description;
        public string   specs;
        public int      parent_category_id;
        public int      holding_id;
        public string   model_bundle_id;
        /// <summary>
        /// Only content ids, whereas Holding and Category embed full ContentData entries.
        /// </summary>
        public List<int>                content;
    }
    
    public class ContentData
    {
        public string format;
        public string url;
        public string preview_url;
        public int size;

        public ContentType MediaType
        {
            get
            {
                // Matching is exact and case-sensitive: "Image" or a null format falls to the
                // default and gives NONE.
                switch (format)
                {
                    case "image":
                        return ContentType.Image;
                    case "video":
                        return ContentType.Video;
                    case "logo":
                        return ContentType.Logo;
                    case "model3d":
                        return ContentType.Model;
                    default:
                        return ContentType.NONE;
                }
            }
        }
    }
}
