/*
 * Covers the product library, the field's inventory and show saving through XmlSerializer. It also
 * checks how a node places effects on ports. Write and Read are shared with CharacterizationTests.
 * ProductFactory holds one library for the whole process, so products added in one test stay in it
 * afterwards. Tests that make a Field run on DispatcherThread because a new Field touches XBeeIO.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using LaunchPad.Core;
using MFToolkit.Net.XBee;
using Xunit;

namespace LaunchPad.Core.Tests
{
    /// <summary>
    /// The product library, the inventory and the show file through the model's own code.
    /// </summary>
    public class ShowTests
    {
        /// <summary>
        /// Serializes the value with XmlSerializer for its declared type T and returns the XML
        /// text.
        /// </summary>
        internal static string Write<T>(T value)
        {
            var writer = new StringWriter();
            new XmlSerializer(typeof(T)).Serialize(writer, value);
            return writer.ToString();
        }

        /// <summary>
        /// The inverse of Write; T must match the type the text was written as.
        /// </summary>
        internal static T Read<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }

        [Fact]
        public void TheLibraryKeepsUniqueIdsFindsByNameOrReferenceAndAlwaysHasTheDefault()
        {
            var factory = ProductFactory.Instance;
            var comet = new Product("Comet");
            factory.AddProduct(comet);
            // A second product with the same name but a new id is accepted, because only ids must
            // be unique.
            factory.AddProduct(new Product("Comet"));

            // An empty Guid is refused as an id.
            Assert.Throws<ArgumentException>(() => factory.AddProduct(new Product("Empty") { Id = Guid.Empty }));
            Assert.Throws<ArgumentException>(() => factory.AddProduct(new Product("Copy") { Id = comet.Id }));
            // With two products named "Comet", the lookup by name returns the first one added.
            Assert.Same(comet, factory.GetProduct("Comet"));

            Product found;
            Assert.True(factory.TryGetProduct(new IdRef<Product>(comet), out found));
            Assert.Same(comet, found);
            // An IdRef carrying an id the library never saw is not found.
            Assert.False(factory.TryGetProduct(new IdRef<Product> { Id = Guid.NewGuid() }, out found));

            factory.RemoveProduct(comet.Id);
            Assert.DoesNotContain(comet, ProductFactory.Products);
            // The default product is still in the library after removals, matched by Equals since
            // this is a new instance.
            Assert.Contains(new DefaultProduct(), ProductFactory.Products);
        }

        [Fact]
        public void InventoryCountsTracksPerProductKeepsShowCountsAndRemovesProducts()
        {
            DispatcherThread.Run(() =>
            {
                var comet = new Product("Comet");
                var mine = new Product("Mine");
                var field = new Field();
                // The tracks are made before the products join the library, and the inventory
                // still counts them once they do.
                field.Tracks.Add(comet.CreateEffect());
                field.Tracks.Add(comet.CreateEffect());
                field.Tracks.Add(mine.CreateEffect());

                ProductFactory.Instance.AddProduct(comet);
                ProductFactory.Instance.AddProduct(mine);

                ProductInfo cometLine = field.Inventory.Single(i => i.Product == comet);
                ProductInfo mineLine = field.Inventory.Single(i => i.Product == mine);
                Assert.Equal(2, cometLine.InShow);
                Assert.Equal(1, mineLine.InShow);

                cometLine.InStock = 5;
                // Total is stock plus the tracks in the show: 5 + 2 = 7, and the in-show count is
                // unchanged.
                Assert.Equal(7, cometLine.Total);
                Assert.Equal(2, cometLine.InShow);

                field.Inventory.Remove(mineLine);
                // Removing an inventory line also removes its product from the library.
                Assert.DoesNotContain(mine, ProductFactory.Products);
            });
        }

        [Fact]
        public void AShowGoesToXmlAndBackWithItsProductsTracksNodesAndInventory()
        {
            DispatcherThread.Run(() =>
            {
                var comet = new Product("Comet") { LeadIn = TimeSpan.FromSeconds(1.5), LeadOut = TimeSpan.FromSeconds(2) };
                var mine = new Product("Mine") { LeadIn = TimeSpan.FromSeconds(0.5) };
                ProductFactory.Instance.AddProduct(comet);
                ProductFactory.Instance.AddProduct(mine);
                var field = new Field();
                var alpha = new Node { Name = "Alpha", SerialNumber = new XBeeAddress64(0x0013A20040A1B201), ShortAddress = new XBeeAddress16(0x1001) };
                var bravo = new Node { Name = "Bravo", SerialNumber = new XBeeAddress64(0x0013A20040A1B202), ShortAddress = new XBeeAddress16(0x1002) };
                var byHand = new Node { Name = "By hand" };
                field.Nodes.Add(alpha);
                field.Nodes.Add(bravo);
                field.Nodes.Add(byHand);
                EffectTrack first = comet.CreateEffect(), second = mine.CreateEffect(), third = comet.CreateEffect();
                // The events are added out of order; the timeline keeps them sorted, so they load
                // back as 10 then 20.
                first.AddEvent(TimeSpan.FromSeconds(20));
                first.AddEvent(TimeSpan.FromSeconds(10));
                second.AddEvent(TimeSpan.FromSeconds(5));
                second.Port = EffectPort.P3;
                field.Tracks.Add(first);
                field.Tracks.Add(second);
                field.Tracks.Add(third);
                alpha.Effects.Add(first);
                bravo.Effects.Add(second);
                byHand.Effects.Add(third);
                field.Reset();
                // Setting Total to 12 must come back after loading, so the inventory is saved with
                // the show.
                field.Inventory.Single(i => i.Product == comet).Total = 12;

                string library = Write(ProductFactory.Products);
                string show = Write(field);
                // The library is loaded before the show, so the loaded tracks can resolve their
                // products by id.
                ProductFactory.Products = Read<ProductCollection>(library);
                var loaded = Read<Field>(show);
                loaded.Reset();

                Assert.Contains(new DefaultProduct(), ProductFactory.Products);
                var tracks = loaded.Tracks.Cast<EffectTrack>().ToList();
                Assert.Equal(new[] { first.Id, second.Id, third.Id }, tracks.Select(t => t.Id));
                // The products are equal but not the same objects, because the library was
                // replaced by deserialized copies.
                Assert.Equal(new[] { comet, mine, comet }, tracks.Select(t => t.Product));
                Assert.All(tracks, t => Assert.Contains(t.Product, ProductFactory.Products));
                Assert.Equal(new[] { 10.0, 20 }, tracks[0].Timeline.Select(e => e.Time.TotalSeconds));
                // Loaded events take their lead-in from the product: 1.5 s for Comet and 0.5 s for
                // Mine.
                Assert.All(tracks[0].Timeline, e => Assert.Equal(TimeSpan.FromSeconds(1.5), e.LeadIn));
                Assert.Equal(TimeSpan.FromSeconds(0.5), tracks[1].Timeline.Single().LeadIn);
                // A track given no port stays on P0.
                Assert.Equal(EffectPort.P0, tracks[0].Port);
                Assert.Equal(EffectPort.P3, tracks[1].Port);

                Node loadedAlpha = loaded.Nodes.Single(n => n.Name == "Alpha");
                Assert.Equal(0x0013A20040A1B201UL, loadedAlpha.SerialNumber.Value);
                Assert.Equal(new[] { tracks[0] }, loadedAlpha.Effects);
                Assert.Same(loadedAlpha, tracks[0].Node);
                tracks[0].IsHovered = true;
                // Hovering a track marks its bound node as hovered.
                Assert.True(loadedAlpha.IsHovered);
                Assert.Same(loaded.Nodes.Single(n => n.Name == "Bravo"), tracks[1].Node);
                // A node with no radio addresses still keeps its effect through the round trip.
                Node loadedByHand = loaded.Nodes.Single(n => n.Name == "By hand");
                Assert.Equal(new[] { tracks[2] }, loadedByHand.Effects);
                Assert.Same(loadedByHand, tracks[2].Node);
                Assert.Equal(12, loaded.Inventory.Single(i => i.Product.Equals(comet)).Total);
                // Loading yields exactly one inventory line each for Comet and Mine.
                Assert.Equal(2, loaded.Inventory.Count(i => i.Product.Equals(comet) || i.Product.Equals(mine)));
            });
        }

        [Fact]
        public void ANodeMovesAnEffectOffATakenPortAndRefusesANinth()
        {
            var node = new Node { SerialNumber = new XBeeAddress64(0x0013A20040A1B201) };
            var first = new EffectTrack { Port = EffectPort.P4 };
            var second = new EffectTrack { Port = EffectPort.P4 };
            node.Effects.Add(first);
            node.Effects.Add(second);

            // The newcomer keeps its port, and the effect already on P4 is moved to the next port,
            // P5.
            Assert.Equal(EffectPort.P5, first.Port);
            Assert.Equal(EffectPort.P4, second.Port);
            Assert.Same(node, second.Node);

            // Some of these ports are already taken and shift others, but the node ends up holding
            // Node.MaxEffects effects.
            for (int i = 2; i < Node.MaxEffects; i++)
                node.Effects.Add(new EffectTrack { Port = (EffectPort)i });
            // Once the node is full, one more effect throws instead of being placed.
            Assert.Throws<InvalidOperationException>(() => node.Effects.Add(new EffectTrack()));
        }
    }
}
