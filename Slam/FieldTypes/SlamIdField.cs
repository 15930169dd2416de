namespace Slam.FieldTypes
{
    using System;
    using System.Reflection;
    using System.Xml;

    using Microsoft.SharePoint;
    using Microsoft.SharePoint.WebControls;

    /// <summary>
    /// Text field holding the SLAM ID. Its settings are stored as extra attributes in the field
    /// schema XML.
    /// </summary>
    public class SlamIdField : SPFieldText
    {
        #region Custom Attributes
        /// <summary>
        /// The namespaced bellatia attribute wins over the plain one. A missing or unparsable value
        /// gives false. The plain lookup returns an empty string, not null, so an absent attribute
        /// also ends up false.
        /// </summary>
        public bool GenerateValue
        {
            get
            {
                bool value = false;
                Object fieldValue = GetFieldAttribute("GenerateValue");
                Object attributeValue = GetFieldAttribute("GenerateValue", "bellatia");

                if (attributeValue != null)
                {
                    Boolean.TryParse(attributeValue.ToString(), out value);
                }
                else
                {
                    if (fieldValue != null)
                    {
                        Boolean.TryParse(fieldValue.ToString(), out value);
                    }
                }
                return value;
            }
            set
            {
                // Written only in the namespaced form, which the getter reads first.
                this.SetFieldAttribute("bellatia:GenerateValue", "bellatia", value.ToString());
            }
        }
        public bool ShowInForms
        {
            get
            {
                bool value = false;
                Object fieldValue = GetFieldAttribute("ShowInForms");
                Object attributeValue = GetFieldAttribute("ShowInForms", "bellatia");

                if (attributeValue != null)
                {
                    Boolean.TryParse(attributeValue.ToString(), out value);
                }
                else
                {
                    if (fieldValue != null)
                    {
                        Boolean.TryParse(fieldValue.ToString(), out value);
                    }
                }
                return value;
            }
            set
            {
                this.SetFieldAttribute("bellatia:ShowInForms", "bellatia", value.ToString());
            }
        }
        #endregion
        /// <summary>
        /// Construct constructor for SlamIdField. Call parent class costructor 
        /// with same parameters.
        /// </summary>
        /// <param name="fields"></param>
        /// <param name="fieldName"></param>
        public SlamIdField(SPFieldCollection fields, string fieldName)
            : base(fields, fieldName)
        {
        }


        /// <summary>
        /// Construct constructor for SlamIdField. Call parent class costructor 
        /// with same parameters.
        /// </summary>
        /// <param name="fields"></param>
        /// <param name="typeName"></param>
        /// <param name="displayName"></param>
        public SlamIdField(SPFieldCollection fields, string typeName, string displayName)
            : base(fields, typeName, displayName)
        {
        }

        /// <summary>
        /// Override OnAdded method. Hides the field from the view forms 
        /// unless it was already set to be hidden.
        /// </summary>
        /// <param name="op"></param>
        public override void OnAdded(SPAddFieldOptions op)
        {
            base.OnAdded(op);
            
            // The condition amounts to "ShowInViewForms is not true". Unset or false becomes an
            // explicit false and is saved, while an explicit true is left alone.
            if (!ShowInViewForms.HasValue || (ShowInViewForms.HasValue && !ShowInViewForms.Value))
            {
                ShowInViewForms = false;
                Update();
            }
        }


        /// <summary>
        /// Specifies the editor for this field type.
        /// </summary>
        public override BaseFieldControl FieldRenderingControl
        {
            get
            {
                // A new control is built on each access and carries the field's current settings.
                return new SlamIdFieldControl()
                {
                    FieldName = InternalName,
                    GenerateValue = this.GenerateValue,
                    ShowInForms = this.ShowInForms
                };
            }
        }

        #region Reading Custom Attributes
        /// Gets the value of a specified attribute for this field.
        /// 
        /// <summary>
        ///  Gets the value of a specified attribute for this field. Equivalent to ((XmlElement)SPField.SchemaXmlWithResourceTokens).GetAttribute(name, namespaceUri)
        /// </summary>
        /// <param name="attribute">The local name of the attribute.</param>
        /// <param name="namespaceUri">The namespace URI.</param>
        internal string GetFieldAttribute(string attribute, string namespaceUri)
        {
            // Node is not public, so it is read by reflection. A missing property makes this
            // throw.
            Type type = typeof(SlamIdField);
            PropertyInfo node = type.GetProperty("Node", BindingFlags.NonPublic | BindingFlags.Instance);
            return GetNamedStringItem((XmlNode)node.GetValue(this, null), attribute, namespaceUri);
        }

        /// <summary>
        /// Gets the value of a specified attribute for this field.
        /// </summary>
        /// <param name="attribute">The local name of the attribute.</param>
        internal string GetFieldAttribute(string attribute)
        {
            Type type = typeof(SlamIdField);
            // The non-public single-string overload is chosen explicitly. A null result becomes an
            // empty string.
            MethodInfo mi = type.GetMethod("GetFieldAttributeValue", BindingFlags.NonPublic | BindingFlags.Instance, null, new Type[] { typeof(string) }, null);
            var attributeValue = mi.Invoke(this, new object[] { attribute });
            if (attributeValue == null)
            {
                return String.Empty;
            }
            return attributeValue.ToString();
        }

        /// <summary>
        /// Gets the value of the named attribute on the given node, or null if it is not present
        /// </summary>
        /// <param name="node"></param>
        /// <param name="localName"></param>
        /// <param name="namespaceUri"></param>
        /// <returns></returns>
        internal static string GetNamedStringItem(XmlNode node, string localName, string namespaceUri)
        {
            XmlAttributeCollection attributes = node.Attributes;
            XmlNode namedItem = attributes.GetNamedItem(localName, namespaceUri);
            // Null here means the attribute is absent, which lets callers tell it apart from an
            // empty value.
            if (namedItem == null)
            {
                return null;
            }
            return namedItem.Value;
        }
        #endregion

        #region Writting Custom Attributes

        /// <summary>
        /// Properly sets the custom attributes on the field in the field types xml.
        /// </summary>
        /// <param name="attribute">The attribute to set.</param>
        /// <param name="namespaceUri">The namespace that the attribute uses. Such as (bellatia in bellatia:GenerateValue)</param>
        /// <param name="value">The value to assign to the attribute.</param>
        internal void SetFieldAttribute(string attribute, string namespaceUri, string value)
        {
            Type type = typeof(SlamIdField);
            PropertyInfo schemaProp = type.GetProperty("Node", BindingFlags.NonPublic | BindingFlags.Instance);
            // The node is fetched twice. The new attribute is created from the node's own
            // OwnerDocument because an attribute must belong to the same document as its element.
            SetNamedStringItem(((XmlNode)schemaProp.GetValue(this, null)).OwnerDocument, 
                (XmlNode)schemaProp.GetValue(this, null), attribute, namespaceUri, value);
        }

        /// <summary>
        /// Sets the custom attribute on the field in the field types xml.
        /// </summary>
        /// <param name="attribute">The attribute to set.</param>
        /// <param name="value">The value to assign to the attribute.</param> 
        internal void SetFieldAttribute(string attribute, string value)
        {
            Type type = typeof(SlamIdField);
            MethodInfo mi = type.GetMethod("SetFieldAttributeValue", (BindingFlags.NonPublic | BindingFlags.Instance));
            mi.Invoke(this, new object[] { attribute, value });
        }

        /// <summary>
        /// The method used to actually set the custom setting.
        /// </summary>
        /// <param name="document">THe document to set.</param>
        /// <param name="node">The node to set.</param>
        /// <param name="localName">The name of the attribute on the node that needs to be changed</param>
        /// <param name="namespaceUri">The name space describing the attribute (for example: bellatia in bellatia:GenerateValue)</param>
        /// <param name="value">The new value to be assigned to the attribute.</param>
        /// <returns></returns>
        internal string SetNamedStringItem(XmlDocument document, XmlNode node, string localName, string namespaceUri, string value)
        {
            XmlNode oldNode = node.Attributes.GetNamedItem(localName, namespaceUri);
            if (oldNode != null)
            {
                oldNode.Value = value;
            }
            else
            {
                // CreateAttribute takes a qualified name here, so a prefix in localName becomes
                // the attribute's prefix.
                XmlAttribute newAttribute = document.CreateAttribute(localName, namespaceUri);
                newAttribute.Value = value;
                node.Attributes.SetNamedItem(newAttribute);
            }
            return value;
        }

        #endregion
    }
}
