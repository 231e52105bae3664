/*
 * NUnit tests for LookupCollection: its count matches the source list, and binding it clears a
 * mocked ILookupList before adding each source item once. Each test gets a fresh NMock2 mockery,
 * whose expectations are checked after the test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRADADEX.DTO;
using NUnit.Framework;
using NMock2;

namespace BRADADEX.DTO.Test
{
	[TestFixture]
	public class LookupCollectionTest
	{
		private Mockery mockery;
		
		[SetUp]
		public void Setup(){
			mockery = new Mockery();
		}
		
		[TearDown]
		public void TearDown(){
			// Fails the test if any expected Clear or Add call never happened.
			mockery.VerifyAllExpectationsHaveBeenMet();
		}

		[Test]
		public void ShouldBeAbleToCreateLookupCollectionFromListOfLookupDTOs()
		{
			var source = new List<ILookupDTO>();
			
			for(int i = 0; i < 10; i++){
				source.Add(new SimpleLookupDTO(i.ToString(), i.ToString()));
			}
			
			var lookupCollection = new LookupCollection(source);
			
			Assert.AreEqual(source.Count, lookupCollection.Count);
		}

		[Test]
		public void ShouldBeAbleToBindToLookupList()
		{
			var source = new List<ILookupDTO>();
			var lookupList = mockery.NewMock<ILookupList>();
			
			Expect.Once.On(lookupList).Method("Clear");
			
			for(int i = 0; i < 10; i++){
				var lookupDto = new SimpleLookupDTO(i.ToString(), i.ToString());
				source.Add(lookupDto);
				// Each expected Add is matched against this specific DTO.
				Expect.Once.On(lookupList).Method("Add").With(lookupDto);
			}
			
			var lookupCollection =new LookupCollection(source);
			
			lookupCollection.BindTo(lookupList);
		}
	}
}
