using System;
using System.Collections.Generic;
using UnityEngine;

public static class Tests
{
  /// <summary>
  /// Failures are reported by throwing, so testsMain stops at the first failing assert and skips
  /// the remaining tests.
  /// </summary>
  public static void assert(bool b) {
    if(!b) {
      throw new System.Exception("assert failed");
    }
  }

  public static void testOneOutput() {
    unsafe {
      // Fill in all the required stuff.
      World world = new World();
      // The pointer is kept and read after later calls on the same world, so the asserts depend on
      // nodes staying at the address world.get returned.
      Node* producer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> { new ConnectionPointPrototype(){ connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark}}));
      // A node whose only point is an output needs no connection to be satisfied; one update is
      // enough.
      NodeLogic.updateIfNeeded(world);

      // The producer should be satisfied.
      assert(producer->satisfied);
      // The connection point of the producer should be satisfied too.
      assert(world.get(producer->getConnectionPoint(0))->satisfied);
      // The connection point of the producer should contain the right type of item.
      assert(world.get(producer->getConnectionPoint(0))->currentItemType == FluidPrototypeId.Spark);
    }
  }

  public static void testOneInputOneOutput() {
    unsafe {
      // Fill in all the required stuff.
      World world = new World();
      Node* producer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> { new ConnectionPointPrototype(){ connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark }}));
      Node* consumer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype> { new ConnectionPointPrototype(){ connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark }}));
      NodeLogic.updateIfNeeded(world);

      // The consumer should not be satisfied because it is not connected to the producer.
      assert(!consumer->satisfied);
      // Same happens for it's ConnectionPoint.
      assert(!world.get(consumer->getConnectionPoint(0))->satisfied);

      // Connect them, and see what happens.
      NodeLogic.connect(world, producer->getConnectionPoint(0), consumer->getConnectionPoint(0));
      NodeLogic.updateIfNeeded(world);

      // Now the consumer is satisfied.
      assert(consumer->satisfied);
      // And its ConnectionPoint too.
      assert(world.get(consumer->getConnectionPoint(0))->satisfied);
    }
  }

  public static void testIntermediate() {
    unsafe {
      // Fill in all the required stuff.
      World world = new World();
      Node* producer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype(){ connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark} }));
      Node* fluidFlowRegulator = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype(){ connectionType = ConnectionPointType.IntermediateConnection}, new ConnectionPointPrototype(){ connectionType = ConnectionPointType.IntermediateConnection} }));
      Node* consumer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype(){ connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark} }));

      // Make these two connected.
      NodeLogic.connect(world, producer->getConnectionPoint(0), fluidFlowRegulator->getConnectionPoint(0));
      NodeLogic.updateIfNeeded(world);

      // The new node should be satisfied.
      assert(fluidFlowRegulator->satisfied);
      // And its ConnectionPoints should too.
      assert(world.get(fluidFlowRegulator->getConnectionPoint(0))->satisfied);
      assert(world.get(fluidFlowRegulator->getConnectionPoint(1))->satisfied);

      // Fluid cannot proceed.
      assert(!consumer->satisfied);
      assert(!world.get(consumer->getConnectionPoint(0))->satisfied);

      // Connect the remaining pair.
      NodeLogic.connect(world, fluidFlowRegulator->getConnectionPoint(1), consumer->getConnectionPoint(0));
      NodeLogic.updateIfNeeded(world);

      // Everything is connected. So all of them should be satisfied.
      assert(fluidFlowRegulator->satisfied);
      assert(world.get(fluidFlowRegulator->getConnectionPoint(0))->satisfied);
      assert(world.get(fluidFlowRegulator->getConnectionPoint(1))->satisfied);
      assert(consumer->satisfied);
      assert(world.get(consumer->getConnectionPoint(0))->satisfied);
    }
  }

  public static void testIntermediateWrongType() {
    unsafe {
      // Fill in all the required stuff.
      World world = new World();
      Node* producer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype(){ connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Exo} }));
      Node* fluidFlowRegulator = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype(){ connectionType = ConnectionPointType.IntermediateConnection}, new ConnectionPointPrototype(){ connectionType = ConnectionPointType.IntermediateConnection} }));
      Node* consumer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype(){ connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark} }));

      // Make these two connected.
      NodeLogic.connect(world, producer->getConnectionPoint(0), fluidFlowRegulator->getConnectionPoint(0));
      NodeLogic.updateIfNeeded(world);

      // The new node should be satisfied.
      assert(fluidFlowRegulator->satisfied);
      // And its ConnectionPoints should too.
      assert(world.get(fluidFlowRegulator->getConnectionPoint(0))->satisfied);
      // Intermediate points have no staticItemType and take the item type from upstream, here Exo
      // on both points.
      assert(world.get(fluidFlowRegulator->getConnectionPoint(0))->currentItemType == FluidPrototypeId.Exo);
      assert(world.get(fluidFlowRegulator->getConnectionPoint(1))->satisfied);
      assert(world.get(fluidFlowRegulator->getConnectionPoint(1))->currentItemType == FluidPrototypeId.Exo);

      // Fluid cannot proceed.
      assert(!consumer->satisfied);
      assert(!world.get(consumer->getConnectionPoint(0))->satisfied);

      // Connect the remaining pair.
      NodeLogic.connect(world, fluidFlowRegulator->getConnectionPoint(1), consumer->getConnectionPoint(0));
      NodeLogic.updateIfNeeded(world);

      // This time, The fluidFlowRegulator is still satisfied and has valid items in (See the asserts above.), but the consumer's condition does not match.
      assert(fluidFlowRegulator->satisfied);
      assert(world.get(fluidFlowRegulator->getConnectionPoint(0))->satisfied);
      assert(world.get(fluidFlowRegulator->getConnectionPoint(0))->currentItemType == FluidPrototypeId.Exo);
      assert(world.get(fluidFlowRegulator->getConnectionPoint(1))->satisfied);
      assert(world.get(fluidFlowRegulator->getConnectionPoint(1))->currentItemType == FluidPrototypeId.Exo);
      // A type mismatch at the consumer does not reach back upstream: the regulator stays
      // satisfied while the Spark input fed with Exo does not.
      assert(!consumer->satisfied);
      assert(!world.get(consumer->getConnectionPoint(0))->satisfied);
    }
  }

  public static void testMakeASandwich() {
    unsafe {
      // Fill in all the required stuff.
      World world = new World();
      Node* bottomBlockProducer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark} }));
      Node* topBlockProducer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype(){ connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Exo} }));
      Node* mergeAndLimitNode = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype(){ connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark}, new ConnectionPointPrototype(){ connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Exo} }));

      // Connect the bottom blocks.
      NodeLogic.connect(world, bottomBlockProducer->getConnectionPoint(0), mergeAndLimitNode->getConnectionPoint(0));
      NodeLogic.updateIfNeeded(world);

      // The node should not be satisfied
      assert(!mergeAndLimitNode->satisfied);
      // Satisfaction is kept per connection point: the fed Spark input is satisfied while the
      // unfed Exo input is not, and the node needs both.
      assert(world.get(mergeAndLimitNode->getConnectionPoint(0))->satisfied);
      assert(!world.get(mergeAndLimitNode->getConnectionPoint(1))->satisfied);

      NodeLogic.connect(world, topBlockProducer->getConnectionPoint(0), mergeAndLimitNode->getConnectionPoint(1));
      NodeLogic.updateIfNeeded(world);

      // The node should be satisfied now
      assert(mergeAndLimitNode->satisfied);
      assert(world.get(mergeAndLimitNode->getConnectionPoint(0))->satisfied);
      assert(world.get(mergeAndLimitNode->getConnectionPoint(1))->satisfied);
    }
  }

  public static void testConnectionDirection() {
    unsafe {
      World world = new World();
      Node* producer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{new ConnectionPointPrototype(){ connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark}}));
      Node* consumer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{new ConnectionPointPrototype(){ connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark}}));
      Node* intermediate = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{new ConnectionPointPrototype(){ connectionType = ConnectionPointType.IntermediateConnection}, new ConnectionPointPrototype(){ connectionType = ConnectionPointType.IntermediateConnection}}));

      // We connect them in random order. But in reversed direction of the actual fluid flow this time.
      NodeLogic.connect(world, consumer->getConnectionPoint(0), intermediate->getConnectionPoint(1));
      NodeLogic.connect(world, intermediate->getConnectionPoint(0), producer->getConnectionPoint(0));
      NodeLogic.updateIfNeeded(world);

      // The directions will reset the nodes' distance.
      assert(world.get(producer->getConnectionPoint(0))->distanceFromProducer == 0);
      assert(world.get(intermediate->getConnectionPoint(0))->distanceFromProducer == 1);
      assert(world.get(intermediate->getConnectionPoint(1))->distanceFromProducer == 2);
      assert(world.get(consumer->getConnectionPoint(0))->distanceFromProducer == 3);

      // The number of the directed connections should now be 2.
      assert(world.directedConnections.Count == 2);

      // And the directed connections should be registered as we wanted.
      assert(world.directedConnections.Contains(new ConnectionPair(world, producer->getConnectionPoint(0), intermediate->getConnectionPoint(0))));
      assert(world.directedConnections.Contains(new ConnectionPair(world, intermediate->getConnectionPoint(1), consumer->getConnectionPoint(0))));
    }
  }

  public static void testBucketFill() {
    unsafe {
      World world = new World();
      Node* producer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark} }));
      Node* bucket = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.BucketInput}, new ConnectionPointPrototype() {connectionType = ConnectionPointType.BucketOutput} }));

      NodeLogic.connect(world, producer->getConnectionPoint(0), bucket->getConnectionPoint(0));
      // updateBuckets moves the amount and updateIfNeeded recomputes satisfied and consuming. Each
      // updateBuckets call with a feeding producer adds exactly one, so one call gives 1 and two
      // calls give 2.
      NodeLogic.updateBuckets(world);
      NodeLogic.updateIfNeeded(world);

      assert(bucket->bucketAmount == 1);
      assert(bucket->satisfied);
      // A producer feeding a bucket counts as consuming, and so does the bucket's input, with no
      // further consumer behind it.
      assert(world.get(producer->getConnectionPoint(0))->consuming);
      assert(world.get(bucket->getConnectionPoint(0))->consuming);

      NodeLogic.updateBuckets(world);
      NodeLogic.updateIfNeeded(world);

      assert(bucket->bucketAmount == 2);
      assert(bucket->satisfied);
      assert(world.get(producer->getConnectionPoint(0))->consuming);
      assert(world.get(bucket->getConnectionPoint(0))->consuming);
    }
  }

  public static void testBucketDrain() {
    unsafe {
      World world = new World();
      Node* producer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark} }));
      Node* bucket = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.BucketInput}, new ConnectionPointPrototype() {connectionType = ConnectionPointType.BucketOutput} }));
      Node* drain = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark} }));

      NodeLogic.connect(world, producer->getConnectionPoint(0), bucket->getConnectionPoint(0));
      NodeLogic.updateBuckets(world);
      NodeLogic.updateBuckets(world);
      NodeLogic.updateIfNeeded(world);

      // The drain's point is not even connected. So it has to be not consuming.
      assert(!world.get(drain->getConnectionPoint(0))->consuming);
      // The bucket should be a satisfied source of the spark.
      assert(world.get(bucket->getConnectionPoint(0))->consuming);
      // Obviously the producer is consuming, too.
      assert(world.get(producer->getConnectionPoint(0))->consuming);

      // Disconnect the producer.
      NodeLogic.disconnect(world, producer->getConnectionPoint(0));
      // Connect the drain to the bucket's output.
      NodeLogic.connect(world, bucket->getConnectionPoint(1), drain->getConnectionPoint(0));
      // Only updateIfNeeded runs here, so the bucket amount stays at 2. Amounts change only on
      // updateBuckets.
      NodeLogic.updateIfNeeded(world);

      // The bucket and the drain are still satisifed.
      assert(bucket->bucketAmount == 2);
      assert(bucket->satisfied);
      assert(drain->satisfied);
      // The drain's point is now a consumer.
      assert(world.get(drain->getConnectionPoint(0))->consuming);
      // The bucket's output is also a consumer.
      assert(world.get(bucket->getConnectionPoint(1))->consuming);
      // The bucket's input stopped consuming as it's producer disconnected.
      assert(!world.get(bucket->getConnectionPoint(0))->consuming);
      // The disconnected producer should be -obviously- not consuming.
      assert(!world.get(producer->getConnectionPoint(0))->consuming);

      // With the input cut off and the drain attached, each updateBuckets call takes one out: 2,
      // then 1, then 0.
      NodeLogic.updateBuckets(world);
      NodeLogic.updateIfNeeded(world);

      // The bucket and the drain are still satisifed, too.
      assert(bucket->bucketAmount == 1);
      assert(bucket->satisfied);
      assert(drain->satisfied);

      NodeLogic.updateBuckets(world);
      NodeLogic.updateIfNeeded(world);

      // The drain is now not satisifed as it has nothing in the bucket to consume.
      assert(bucket->bucketAmount == 0);
      // An empty bucket is unsatisfied, and that carries on to the drain fed from it.
      assert(!bucket->satisfied);
      assert(!drain->satisfied);
    }
  }

  public static void testBucketFilter() {
    unsafe {
      World world = new World();
      Node* correctProducer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark} }));
      Node* wrongProducer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Flux} }));
      // Giving a BucketInput a staticItemType makes it accept only that item. Without one, as in
      // the other bucket tests, it takes whatever arrives.
      Node* filter = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.BucketInput, staticItemType = FluidPrototypeId.Spark}, new ConnectionPointPrototype() {connectionType = ConnectionPointType.BucketOutput} }));

      NodeLogic.connect(world, wrongProducer->getConnectionPoint(0), filter->getConnectionPoint(0));
      NodeLogic.updateBuckets(world);
      NodeLogic.updateIfNeeded(world);

      // The filter refuses to eat flux as it only accepts sparks.
      assert(filter->bucketItem == FluidPrototypeId.None);
      // A rejected item leaves the bucket empty with bucketItem None, so nothing is counted for
      // it.
      assert(filter->bucketAmount == 0);
      // It'd be sad if the filter liked it.
      assert(!filter->satisfied);

      NodeLogic.disconnect(world, filter->getConnectionPoint(0));
      NodeLogic.connect(world, correctProducer->getConnectionPoint(0), filter->getConnectionPoint(0));
      NodeLogic.updateBuckets(world);
      NodeLogic.updateIfNeeded(world);

      assert(filter->bucketItem == FluidPrototypeId.Spark);
      assert(filter->bucketAmount == 1);
      assert(filter->satisfied);
      
      // Filters are pretty clingy. One they stuck to a fliud, they're not willing to change.
      NodeLogic.disconnect(world, filter->getConnectionPoint(0));
      NodeLogic.connect(world, wrongProducer->getConnectionPoint(0), filter->getConnectionPoint(0));
      NodeLogic.updateBuckets(world);
      NodeLogic.updateIfNeeded(world);

      // This time, the filter still loves sparks. It ignores the flux!
      assert(filter->bucketItem == FluidPrototypeId.Spark);
      // The flux is neither stored nor counted, and the held sparks are kept: the amount stays at
      // 1 instead of resetting or growing.
      assert(filter->bucketAmount == 1);
      assert(filter->satisfied);
    }
  }

  public static void testBucketClearOnItemChange() {
    unsafe {
      World world = new World();
      Node* correctProducer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark} }));
      Node* wrongProducer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Flux} }));
      Node* pan = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.BucketInput}, new ConnectionPointPrototype() {connectionType = ConnectionPointType.BucketOutput} }));

      NodeLogic.connect(world, correctProducer->getConnectionPoint(0), pan->getConnectionPoint(0));
      NodeLogic.updateBuckets(world);
      NodeLogic.updateBuckets(world);
      NodeLogic.updateBuckets(world);
      NodeLogic.updateIfNeeded(world);

      // The pan is obviously filled with sparks.
      assert(pan->bucketItem == FluidPrototypeId.Spark);
      // The amount of sparks are also 3.
      assert(pan->bucketAmount == 3);
      // The pan is a satisfied customer.
      assert(pan->satisfied);

      // Disconnect the producer, even though the pan has some items
      NodeLogic.disconnect(world, pan->getConnectionPoint(0));
      // Connect to anything with flux.
      NodeLogic.connect(world, wrongProducer->getConnectionPoint(0), pan->getConnectionPoint(0));
      NodeLogic.updateBuckets(world);
      NodeLogic.updateIfNeeded(world);

      // The pan does clear itself upon item change. This test actually tests how bucket interacts with node changes.
      assert(pan->bucketItem == FluidPrototypeId.Flux);
      // Clearing and refilling happen in the same updateBuckets call, so 3 sparks become 1 flux,
      // not 0.
      assert(pan->bucketAmount == 1);
      assert(pan->satisfied);
    }
  }

  public static void testBucketClearOnItemChangeThroughIntermediate() {
    unsafe {
      World world = new World();
      // Those producing nodes influence the network by their node type.
      Node* correctProducer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark} }));
      Node* wrongProducer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Flux} }));
      Node* intermediates = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.IntermediateConnection}, new ConnectionPointPrototype() {connectionType = ConnectionPointType.IntermediateConnection} }));
      Node* pan = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.BucketInput}, new ConnectionPointPrototype() {connectionType = ConnectionPointType.BucketOutput} }));

      // The chain is connected downstream first, again leaving the direction to updateIfNeeded.
      NodeLogic.connect(world, intermediates->getConnectionPoint(1), pan->getConnectionPoint(0));
      NodeLogic.connect(world, correctProducer->getConnectionPoint(0), intermediates->getConnectionPoint(0));
      NodeLogic.updateBuckets(world);
      NodeLogic.updateBuckets(world);
      NodeLogic.updateBuckets(world);
      NodeLogic.updateIfNeeded(world);

      assert(pan->bucketItem == FluidPrototypeId.Spark);
      assert(pan->bucketAmount == 3);
      assert(pan->satisfied);
      // The whole connected chain is consuming.
      assert(world.get(pan->getConnectionPoint(0))->consuming);
      assert(world.get(intermediates->getConnectionPoint(0))->consuming);
      assert(world.get(intermediates->getConnectionPoint(1))->consuming);
      assert(world.get(correctProducer->getConnectionPoint(0))->consuming);
      assert(!world.get(wrongProducer->getConnectionPoint(0))->consuming);

      // Now disconnect the preceding node again.
      NodeLogic.disconnect(world, intermediates->getConnectionPoint(0));
      NodeLogic.updateBuckets(world);
      NodeLogic.updateIfNeeded(world);

      // The pan still stores the right stuff and satisfies the right condition, though its predecessor is now inaccessible.
      assert(pan->bucketItem == FluidPrototypeId.Spark);
      // The amount stays at 3 through this updateBuckets call because nothing feeds the input and
      // no output point is connected.
      assert(pan->bucketAmount == 3);
      assert(pan->satisfied);

      // Nodes that no longer have a valid predecessor do not consume.
      assert(!world.get(pan->getConnectionPoint(0))->consuming);
      assert(!world.get(intermediates->getConnectionPoint(0))->consuming);
      assert(!world.get(intermediates->getConnectionPoint(1))->consuming);
      assert(!world.get(correctProducer->getConnectionPoint(0))->consuming);
      assert(!world.get(wrongProducer->getConnectionPoint(0))->consuming);

      // The wrongProducer now saves the day.
      NodeLogic.connect(world, wrongProducer->getConnectionPoint(0), intermediates->getConnectionPoint(0));
      NodeLogic.updateBuckets(world);
      NodeLogic.updateIfNeeded(world);

      // The pan does clear itself upon item change. This test actually tests how bucket interacts with node changes.
      assert(pan->bucketItem == FluidPrototypeId.Flux);
      // The item change travels through the intermediate points, so the pan resets just as with a
      // direct connection: 3 sparks become 1 flux.
      assert(pan->bucketAmount == 1);
      assert(pan->satisfied);

      // The intermediates and the new producer consume, the old producer does not.
      assert(world.get(intermediates->getConnectionPoint(0))->consuming);
      assert(world.get(intermediates->getConnectionPoint(1))->consuming);
      assert(!world.get(correctProducer->getConnectionPoint(0))->consuming);
      assert(world.get(wrongProducer->getConnectionPoint(0))->consuming);
    }
  }

  public static void testBucketChain() {
    unsafe {
      World world = new World();
      // Those producing nodes influence the network by their node type.
      Node* correctProducer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark} }));
      Node* wrongProducer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Flux} }));
      // First pan
      Node* pan1 = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.BucketInput}, new ConnectionPointPrototype() {connectionType = ConnectionPointType.BucketOutput} }));
      // Second pan
      Node* pan2 = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{ new ConnectionPointPrototype() {connectionType = ConnectionPointType.BucketInput}, new ConnectionPointPrototype() {connectionType = ConnectionPointType.BucketOutput} }));

      NodeLogic.connect(world, correctProducer->getConnectionPoint(0), pan1->getConnectionPoint(0));
      NodeLogic.connect(world, pan1->getConnectionPoint(1), pan2->getConnectionPoint(0));
      NodeLogic.updateBuckets(world);
      NodeLogic.updateBuckets(world);
      NodeLogic.updateIfNeeded(world);

      // After two updateBuckets calls each pan holds 1 spark. The next call leaves the first pan
      // at 1 and raises the second to 2.
      assert(pan1->bucketItem == FluidPrototypeId.Spark);
      assert(pan1->bucketAmount == 1);
      assert(pan1->satisfied);
      assert(pan2->bucketItem == FluidPrototypeId.Spark);
      assert(pan2->bucketAmount == 1);
      assert(pan2->satisfied);
      
      // Update the buckets again. The first pan passes on what it receives, so only the second pan grows.
      NodeLogic.updateBuckets(world);
      NodeLogic.updateIfNeeded(world);

      assert(pan1->bucketItem == FluidPrototypeId.Spark);
      assert(pan1->bucketAmount == 1);
      assert(pan1->satisfied);
      assert(pan2->bucketItem == FluidPrototypeId.Spark);
      assert(pan2->bucketAmount == 2);
      assert(pan2->satisfied);

      NodeLogic.disconnect(world, pan1->getConnectionPoint(0));
      NodeLogic.connect(world, wrongProducer->getConnectionPoint(0), pan1->getConnectionPoint(0));
      NodeLogic.updateBuckets(world);
      NodeLogic.updateIfNeeded(world);

      // The pan1 clears exessive ingredients. the pan2 now has wrong content too.
      assert(pan1->bucketItem == FluidPrototypeId.Flux);
      assert(pan1->bucketAmount == 1);
      assert(pan1->satisfied);
      assert(pan2->bucketItem == FluidPrototypeId.Flux);
      // The second pan takes the new item type at once but with amount 0, so its 2 sparks are gone
      // and it is unsatisfied before any flux has reached it.
      assert(pan2->bucketAmount == 0);
      assert(!pan2->satisfied);
    }
  }

  public static void testIsConsuming() {
    unsafe {
      World world = new World();
      Node* producer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{new ConnectionPointPrototype(){ connectionType = ConnectionPointType.Output, staticItemType = FluidPrototypeId.Spark}}));
      Node* firstIntermediate = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{new ConnectionPointPrototype(){ connectionType = ConnectionPointType.IntermediateConnection}, new ConnectionPointPrototype(){ connectionType = ConnectionPointType.IntermediateConnection}}));
      Node* secondIntermediate = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{new ConnectionPointPrototype(){ connectionType = ConnectionPointType.IntermediateConnection}, new ConnectionPointPrototype(){ connectionType = ConnectionPointType.IntermediateConnection}}));
      Node* consumer = world.get(NodeLogic.addNode(world, new List<ConnectionPointPrototype>{new ConnectionPointPrototype(){ connectionType = ConnectionPointType.Input, staticItemType = FluidPrototypeId.Spark}}));

      NodeLogic.connect(world, producer->getConnectionPoint(0), firstIntermediate->getConnectionPoint(0));
      NodeLogic.connect(world, firstIntermediate->getConnectionPoint(1), secondIntermediate->getConnectionPoint(0));
      NodeLogic.updateIfNeeded(world);

      // Satisfied and consuming are separate flags: every point up to the open end is satisfied,
      // but none consumes until the chain reaches a satisfied input.
      assert(world.get(producer->getConnectionPoint(0))->satisfied);
      // However the fluid is not flowing as their precedeing node is unsatisfied.
      // No one is consuming it.
      assert(!world.get(producer->getConnectionPoint(0))->consuming);
      assert(world.get(firstIntermediate->getConnectionPoint(0))->satisfied);
      assert(!world.get(firstIntermediate->getConnectionPoint(0))->consuming);
      assert(world.get(firstIntermediate->getConnectionPoint(1))->satisfied);
      assert(!world.get(firstIntermediate->getConnectionPoint(1))->consuming);
      assert(world.get(secondIntermediate->getConnectionPoint(0))->satisfied);
      assert(!world.get(secondIntermediate->getConnectionPoint(0))->consuming);
      assert(world.get(secondIntermediate->getConnectionPoint(1))->satisfied);
      assert(!world.get(secondIntermediate->getConnectionPoint(1))->consuming);
      assert(!world.get(consumer->getConnectionPoint(0))->satisfied);
      assert(!world.get(consumer->getConnectionPoint(0))->consuming);

      NodeLogic.connect(world, secondIntermediate->getConnectionPoint(1), consumer->getConnectionPoint(0));
      NodeLogic.updateIfNeeded(world);

      // Then all of them are consuming.
      assert(world.get(producer->getConnectionPoint(0))->satisfied);
      assert(world.get(producer->getConnectionPoint(0))->consuming);
      assert(world.get(firstIntermediate->getConnectionPoint(0))->satisfied);
      assert(world.get(firstIntermediate->getConnectionPoint(0))->consuming);
      assert(world.get(firstIntermediate->getConnectionPoint(1))->satisfied);
      assert(world.get(firstIntermediate->getConnectionPoint(1))->consuming);
      assert(world.get(secondIntermediate->getConnectionPoint(0))->satisfied);
      assert(world.get(secondIntermediate->getConnectionPoint(0))->consuming);
      assert(world.get(secondIntermediate->getConnectionPoint(1))->satisfied);
      assert(world.get(secondIntermediate->getConnectionPoint(1))->consuming);
      assert(world.get(consumer->getConnectionPoint(0))->satisfied);
      assert(world.get(consumer->getConnectionPoint(0))->consuming);

      // If something in the middle is disconnected, everything wiggles.
      NodeLogic.disconnect(world, secondIntermediate->getConnectionPoint(0));
      NodeLogic.updateIfNeeded(world);

      // A disconnect clears satisfied only downstream of the cut. Points upstream stay satisfied
      // and only stop consuming.
      assert(world.get(producer->getConnectionPoint(0))->satisfied);
      assert(!world.get(producer->getConnectionPoint(0))->consuming);
      assert(world.get(firstIntermediate->getConnectionPoint(0))->satisfied);
      assert(!world.get(firstIntermediate->getConnectionPoint(0))->consuming);
      assert(world.get(firstIntermediate->getConnectionPoint(1))->satisfied);
      assert(!world.get(firstIntermediate->getConnectionPoint(1))->consuming);
      assert(!world.get(secondIntermediate->getConnectionPoint(0))->satisfied);
      assert(!world.get(secondIntermediate->getConnectionPoint(0))->consuming);
      assert(!world.get(secondIntermediate->getConnectionPoint(1))->satisfied);
      assert(!world.get(secondIntermediate->getConnectionPoint(1))->consuming);
      assert(!world.get(consumer->getConnectionPoint(0))->satisfied);
      assert(!world.get(consumer->getConnectionPoint(0))->consuming);
    }
  }

  public static unsafe void testSlabAllocator() {
    PropAllocator propAllocator = new PropAllocator();

    // At least there are two of them as test props.
    assert(propAllocator.slabs.size >= 2);

    // Slabs are read by position before any allocate call, and a fresh slab must be unallocated
    // with generation 0.
    Prop* ptr0 = propAllocator.slabs.get(0);
    // Allocated region should be coherent.
    assert(!ptr0->slabHeader.allocated);
    assert(ptr0->slabHeader.generation == 0);

    Prop* ptr1 = propAllocator.slabs.get(1);
    // Allocated region should be coherent.
    assert(!ptr1->slabHeader.allocated);
    assert(ptr1->slabHeader.generation == 0);

    // Allocate and deallocate the same slabs repeatedly.
    var propHandle0 = propAllocator.allocate();
    // The first slab is handed out first.
    assert(propAllocator.get(propHandle0) == ptr0);
    assert(ptr0->slabHeader.allocated);
    // The header index runs one ahead of the slab position: slab 0 carries index 1 and slab 1
    // carries index 2, and a reused slab keeps the same index.
    assert(ptr0->slabHeader.index == 1);
    // The generation is raised on allocate, not on free: 0 when fresh, 1 after the first allocate,
    // still 1 after free, then 2 once the slot is handed out again.
    assert(ptr0->slabHeader.generation == 1);

    var propHandle1 = propAllocator.allocate();
    // The second region is now allocated.
    assert(propAllocator.get(propHandle1) == ptr1);
    assert(ptr1->slabHeader.allocated);
    assert(ptr1->slabHeader.index == 2);
    assert(ptr1->slabHeader.generation == 1);

    propAllocator.free(propHandle0);
    propAllocator.free(propHandle1);
    // The allocated data are really deallocated.
    assert(propAllocator.tryGet(propHandle0) == null);
    assert(propAllocator.tryGet(propHandle1) == null);

    // The slabs are freed.
    assert(!ptr0->slabHeader.allocated);
    assert(ptr0->slabHeader.generation == 1);
    assert(!ptr1->slabHeader.allocated);
    assert(ptr1->slabHeader.generation == 1);

    // Reuse the deallocated memory.
    var reusedHandle0 = propAllocator.allocate();
    // Just reuse the memory region as they are not in use anymore.
    assert(propAllocator.get(reusedHandle0) == ptr0);
    assert(ptr0->slabHeader.allocated);
    assert(ptr0->slabHeader.index == 1);
    // The generation has to be updated. 2 since the slab (but not the prop noted by propHandle0) is now used twice.
    assert(ptr0->slabHeader.generation == 2);

    var reusedHandle1 = propAllocator.allocate();
    // Just reuse the memory region as they are not in use anymore.
    assert(propAllocator.get(reusedHandle1) == ptr1);
    assert(ptr1->slabHeader.allocated);
    assert(ptr1->slabHeader.index == 2);
    assert(ptr1->slabHeader.generation == 2);
  }

  public static void testBit32() {
    int bits = 0;
    // One bit is set at a time and must be the only one that reads back true; it is cleared again
    // so bits is 0 before the next position. Position 31 is the sign bit of int.
    for(int i = 0; i<32; i++) {
      Bit.set(ref bits, i, true);
      for(int j = 0; j<32; j++) {
        if(i == j) {
          assert(Bit.get(bits, j));
        }
        else {
          assert(!Bit.get(bits, j));
        }
      }
      Bit.set(ref bits, i, false);
    }
  }

  public static void testBit8() {
    byte bits = 0;
    // The same check for a byte, over positions 0 to 7.
    for(int i = 0; i<8; i++) {
      Bit.set(ref bits, i, true);
      for(int j = 0; j<8; j++) {
        if(i == j) {
          assert(Bit.get(bits, j));
        }
        else {
          assert(!Bit.get(bits, j));
        }
      }
      Bit.set(ref bits, i, false);
    }
  }

  /// <summary>
  /// Every test builds its own World or PropAllocator, so the order of these calls carries no state
  /// from one test to the next.
  /// </summary>
  public static void testsMain(String[] args) {
    testBit32();
    testBit8();

    testOneOutput();
    testOneInputOneOutput();
    testIntermediate();
    testIntermediateWrongType();
    testMakeASandwich();
    testConnectionDirection();

    testBucketFill();
    testBucketDrain();
    testBucketFilter();
    testBucketClearOnItemChange();
    testBucketClearOnItemChangeThroughIntermediate();
    testBucketChain();
    testIsConsuming();

    testSlabAllocator();

    // This function only prints this log when it actually passed all the tests.
    Debug.Log("all tests passed successfully!");
  }
}
