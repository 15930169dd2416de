/*
 * Tests three small SLAM parts. SlamIdField must read its namespaced GenerateValue attribute
 * before the plain one, and keep out of forms. SlamSettings must cache the "slam" site properties
 * per URL until reset. SlamFieldActionContext must keep the SPContext and HttpContext it first
 * reads. The HttpContext case runs in a new app domain through HttpContextProbe, a
 * MarshalByRefObject, so only its bool result comes back across the boundary.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using Microsoft.SharePoint;
using Slam.FieldTypes;
using Xunit;

namespace Slam.Tests
{
    public class PartsTests
    {
        [Fact]
        public void SlamIdFieldReadsTheNamespacedAttributeFirstAndHidesFromViewForms()
        {
            SPWeb web = new SPSite("http://fields").RootWeb;
            SPList list = web.Lists[web.Lists.Add("Fields", "", SPListTemplateType.GenericList)];
            SlamIdField field = new SlamIdField(list.Fields, "SlamIdField", "SlamId");
            // Writes the plain GenerateValue attribute straight into the schema through SPField's
            // non-public setter, so the getter is seen reading it while no namespaced attribute
            // exists yet.
            typeof(SPField).GetMethod("SetFieldAttributeValue", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(field, new object[] { "GenerateValue", "TRUE" });
            Assert.True(field.GenerateValue);
            Assert.False(field.ShowInForms);
            // The setter writes bellatia:GenerateValue="False", and the getter now prefers it,
            // while the plain GenerateValue="TRUE" stays in the schema.
            field.GenerateValue = false;
            Assert.False(field.GenerateValue);
            Assert.Contains("bellatia:GenerateValue=\"False\"", field.SchemaXml);
            Assert.Contains("GenerateValue=\"TRUE\"", field.SchemaXml);

            list.Fields.Add(field);
            // Once added, a field is hidden from view forms by default, but an explicit
            // ShowInViewForms = true set before Add survives it.
            Assert.False(field.ShowInViewForms);
            SlamIdField shown = new SlamIdField(list.Fields, "SlamIdField", "Shown") { ShowInViewForms = true };
            list.Fields.Add(shown);
            Assert.True(shown.ShowInViewForms);
        }

        [Fact]
        public void SlamSettingsCacheSlamPropertiesPerUrlUntilReset()
        {
            // Only slamFirst is kept below: the match on "slam" is case-sensitive, so SlamCase and
            // other are left out.
            Hashtable properties = new SPSite("http://settings").RootWeb.AllProperties;
            properties["slamFirst"] = "1";
            properties["SlamCase"] = "2";
            properties["other"] = "3";
            SlamSiteCollection kept = new SlamSiteCollection("http://settings");
            Assert.Equal(new[] { "slamFirst" }, Keys(kept.Settings.Settings));
            properties["slamLater"] = "4";
            // A second SlamSiteCollection for the same URL still gets the cached set without
            // slamLater.
            Assert.Equal(new[] { "slamFirst" }, Keys(new SlamSiteCollection("http://settings").Settings.Settings));
            // After the reset, the instance made before it sees slamLater too, so Settings reads
            // the shared cache rather than a snapshot per instance.
            SlamSettings.ResetSettings();
            Assert.Equal(new[] { "slamFirst", "slamLater" }, Keys(kept.Settings.Settings));
        }

        private static string[] Keys(Hashtable settings)
        {
            // Sorts the keys so the comparison does not depend on Hashtable order.
            return settings.Keys.Cast<string>().OrderBy(k => k).ToArray();
        }

        [Fact]
        public void SlamFieldActionContextKeepsTheContextsItFirstReads()
        {
            SlamFieldActionContext context = new SlamFieldActionContext();
            SPContext spContext = SPContext.GetContext(null, 0, Env.Web.Lists["Products"].ID, Env.Web);
            SPContext.Current = spContext;
            // The context returned on first read is still returned after SPContext.Current is
            // cleared.
            Assert.Same(spContext, context.SPContext);
            SPContext.Current = null;
            Assert.Same(spContext, context.SPContext);
            Assert.True(Env.InNewDomain<HttpContextProbe>().KeepsTheFirst());
        }
    }

    public class HttpContextProbe : MarshalByRefObject
    {
        public bool KeepsTheFirst()
        {
            SlamFieldActionContext context = new SlamFieldActionContext();
            // A null first read is not kept: the later read picks up the new HttpContext, and that
            // one is still returned after HttpContext.Current is cleared.
            bool none = context.HttpContext == null;
            HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            HttpContext first = context.HttpContext;
            HttpContext.Current = null;
            return none && first != null && first == context.HttpContext;
        }
    }
}
