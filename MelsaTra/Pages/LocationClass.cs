/*
 * Holds plain data shapes for location traffic. reqLocations carries three string fields of a
 * request, and locationsClass is the element type into which BaseContentPage parses the server's
 * JSON location list.
 */
using System;
namespace MelsaTra.Pages
{
    public class reqLocations
    {
        public string evt
        { get; set; }
        public string app
        { get; set; }
        public string key
        { get; set; }
    }
    public class locationsClass
    {
        public string evt
        { get; set; }
        /// <summary>
        /// These value fields are nullable, so a JSON null or a missing member leaves them null and
        /// does not make deserialization fail.
        /// </summary>
        public DateTime? evd
        { get; set; }
        public string id
        { get; set; }
        public string type
        { get; set; }
        public double? lat
        { get; set; }
        public double? lon
        { get; set; }
        public bool? ign
        { get; set; }
        public double? spd
        { get; set; }
        public string add
        { get; set; }
        public bool? pto
        { get; set; }
    }
}
