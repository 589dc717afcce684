/*
 * Article data exchanged through the API as a mutable struct, so copies are independent and an
 * unset instance has null strings and zero numbers.
 */
using Swashbuckle.AspNetCore.Annotations;

namespace Models.Article
{
    public struct ArticleBase
    {
        [SwaggerSchema(description: @"Id des Artikels in Manager", ReadOnly = true)]
        public int Id { get; set; }
        [SwaggerSchema(description: @"Artikelnummer in Manager")]
        public string Number { get; set; }
        [SwaggerSchema(description: @"EANNummer in Manager")]
        public string EAN { get; set; }
        [SwaggerSchema(description: @"Bezeichnung in Manager")]
        public string Description { get; set; }
        [SwaggerSchema(description: @"VK1 in Manager")]
        public double Vk1 { get; set; }
        [SwaggerSchema(description: @"VK2 in Manager")]
        public double Vk2 { get; set; }
        /// <summary>
        /// Quantity and ToCalculate are marked WriteOnly, so the schema lists them for requests
        /// only, while Id is ReadOnly and appears in responses only.
        /// </summary>
        [SwaggerSchema(description: @"angegeben Anzahl", WriteOnly = true)]
        public double Quantity { get; set; }
        [SwaggerSchema(description: @"Soll Artikel berechnet werden", WriteOnly = true)]
        public bool ToCalculate { get; set; }
        [SwaggerSchema(description: @"Id des Anhangs des Worksteps")]
        public int IdInWorkstep { get; set; }
    }
}
