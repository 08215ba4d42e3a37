namespace Renvaren.Controls.AdvancedComboBox.Design
{
    /// <summary>
    /// Determines how component's children collection are serialized at design time.
    /// </summary>
    public enum DesignerSerializationVisibility
    {
        /// <summary>
        /// Indicates that the serializer should serialize the contents of the object's type converter.
        /// </summary>
        Content = 0,

        /// <summary>
        /// Indicates that the serializer should not serialize the object.
        /// </summary>
        Hidden = 1,
        
        /// <summary>
        /// Indicates that the serializer should serialize the object instance itself.
        /// </summary>
        Visible = 2
    }
}
