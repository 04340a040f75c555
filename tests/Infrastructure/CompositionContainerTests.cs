/*
 * Checks CompositionContainer registration and resolution: mapping an interface to a type,
 * choosing a constructor for injection, instance sharing per creation policy, enumerating all
 * registrations of an interface, lookup by full type name, prebuilt instances, factories and the
 * service locator. The nested part and consumer types exist only to give the container
 * constructors to pick from.
 */
using System.Linq;

using DALTETEC.GARSALIX.Infrastructure.Composition;
using DALTETEC.GARSALIX.Infrastructure.Composition.Containers;
using DALTETEC.GARSALIX.Infrastructure.Composition.ServiceLocation;
using Xunit;

namespace DALTETEC.GARSALIX.Tests.Infrastructure
{
    public class CompositionContainerTests
    {
        public interface IPart { }

        public class PartA : IPart { }

        public class PartB : IPart { }

        /// <summary>
        /// Has a parameterless constructor and a longer one, so a non-null Part shows the container
        /// chose the longer one and filled both arguments.
        /// </summary>
        public class Consumer
        {
            public Consumer() { }

            public Consumer(IPart part, PartB other) { Part = part; Other = other; }

            public IPart Part { get; }

            public PartB Other { get; }
        }

        /// <summary>
        /// The attributed constructor has one parameter while a longer one also exists; a non-null
        /// Part proves the attribute beats constructor length.
        /// </summary>
        public class PreferringConsumer
        {
            public PreferringConsumer() { }

            [PreferredConstructor]
            public PreferringConsumer(PartB part) { Part = part; }

            public PreferringConsumer(PartA a, PartB b) { }

            public PartB Part { get; }
        }

        [Fact]
        public void Mapping_and_constructor_injection_take_the_longest_constructor()
        {
            var container = new CompositionContainer();
            container.RegisterType(typeof(IPart), typeof(PartA), CreationPolicy.Singleton);
            container.RegisterType(typeof(PartB));
            container.RegisterType(typeof(Consumer));

            var consumer = container.GetInstance<Consumer>();

            Assert.IsType<PartA>(consumer.Part);
            Assert.NotNull(consumer.Other);
        }

        [Fact]
        public void Preferred_constructor_wins_over_the_longest()
        {
            var container = new CompositionContainer();
            container.RegisterType(typeof(PartA));
            container.RegisterType(typeof(PartB));
            container.RegisterType(typeof(PreferringConsumer));

            Assert.NotNull(container.GetInstance<PreferringConsumer>().Part);
        }

        [Fact]
        public void Shared_policies_hand_out_one_instance()
        {
            // One fresh container per policy, so an instance kept under one policy cannot affect
            // the next.
            foreach (var policy in new[] { CreationPolicy.Singleton, CreationPolicy.Shared, CreationPolicy.NonShared })
            {
                var container = new CompositionContainer();
                container.RegisterType(typeof(IPart), typeof(PartA), policy);

                var first = container.GetInstance<IPart>();
                var second = container.GetInstance<IPart>();

                // Singleton and Shared must return the same object twice; NonShared must return
                // two different ones.
                Assert.Equal(policy != CreationPolicy.NonShared, ReferenceEquals(first, second));
            }
        }

        [Fact]
        public void All_instances_of_an_interface_and_lookup_by_full_name()
        {
            var container = new CompositionContainer();
            container.RegisterType(typeof(IPart), typeof(PartA), CreationPolicy.Singleton);
            container.RegisterType(typeof(IPart), typeof(PartB), CreationPolicy.Singleton);

            var all = container.GetAllInstances<IPart>().ToList();

            // GetAllInstances returns implementations in the order they were registered.
            Assert.Equal(new[] { typeof(PartA), typeof(PartB) }, all.Select(p => p.GetType()));
            // The full name of the implementing type works as a lookup key and yields the same
            // singleton that enumeration returned.
            Assert.Same(all[1], container.GetInstance<object>(typeof(PartB).FullName));
        }

        [Fact]
        public void Registered_instance_or_factory_product_is_returned_and_unknown_type_throws()
        {
            var container = new CompositionContainer();
            var instance = new PartA();
            container.RegisterInstance(typeof(IPart), typeof(PartA), instance);
            // The factory runs when Consumer is requested; the test sees its product through the
            // Part it was given.
            container.RegisterInstanceFactory(typeof(Consumer), () => new Consumer(instance, null));

            Assert.Same(instance, container.GetInstance<IPart>());
            Assert.Same(instance, container.GetInstance<Consumer>().Part);
            // PartB was never registered, so resolving it throws ActivationException instead of
            // returning null.
            Assert.Throws<ActivationException>(() => container.GetInstance<PartB>());
        }

        [Fact]
        public void Service_locator_hands_out_the_container_it_is_given()
        {
            var container = new CompositionContainer();
            ServiceLocator.SetLocatorProvider(() => container);

            Assert.Same(container, ServiceLocator.Current);
        }
    }
}
