using System;

namespace CylaLia.WebAPI.Model.BO
{
    /// <summary>
    /// klasa opisuj¹ca obiekt biznesowy
    /// </summary>
    public class BusinessObject : ICloneable
    {
        /// <summary>
        /// konstruktor
        /// </summary>
        public BusinessObject()
        {
            // Both parts start as empty collections, so a new object never has null Header or
            // Childs unless a caller sets them.
            Header = new PropertyInfos();
            Childs = new SubBusinessObjects();
        }
        /// <summary>
        /// Nag³ówek obiektu biznesowego
        /// </summary>
        public PropertyInfos Header { get; set; }

        /// <summary>
        /// Wiersze biznesowe
        /// </summary>
        public SubBusinessObjects Childs { get; set; }

        /// <summary>
        /// metoda kloonuj¹ca
        /// </summary>
        /// <returns></returns>
        public object Clone()
        {
            // The shallow copy shares Header and Childs with the source until the two lines below
            // replace them with their own clones; null parts stay null.
            var d = this.MemberwiseClone() as BusinessObject;
            if (Header != null)
                d.Header = Header.Clone() as PropertyInfos;
            if (Childs != null)
                d.Childs = Childs.Clone() as SubBusinessObjects;
            return d;
        }
    }
}
