/*
 * Declares a serializable record for one sprite in a sheet. It covers identity (id, name,
 * hashCode), a source rectangle, a pivot and offsets for placement, an advance and scale for
 * layout, and an optional Sprite reference. It holds data only.
 */
using System;
using UnityEngine;


namespace TMPro
{
    [Serializable]
    public class SpriteInfo
    {
        public int id;                                          
        public string name;                                    
        public int hashCode;                                   

        public float x;                                        
        public float y;                                      
        public float width;                                    
        public float height;                                 
        public Vector2 pivot;                                 
        public float xOffset;                                   
        public float yOffset;                                  

        public float xAdvance;                                  
        public float scale;                                    

        public Sprite sprite;                                
    }
}
